// Stand-in for the web translation service that Utilities.Translate posts to, which no machine
// here reaches. A small HTTP service on 127.0.0.1: it answers the batchexecute POST with a
// translation computed from the request itself, each line of the text prefixed with the target
// language code ("ja: line"), in the response shape that Translate's regular expressions read.
// No answer is canned.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace TranslateService
{
    /// <summary>
    /// The stand-in service; Url is the address to give to Translate.
    /// </summary>
    public class TranslateServer : IDisposable
    {
        public const string Path = "/_/TranslateWebserverUi/data/batchexecute";

        private readonly HttpListener listener = new HttpListener();
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();

        public string Url { get; }

        /// <summary>
        /// Starts listening on 127.0.0.1 at the given port and answers on a background thread.
        /// </summary>
        public TranslateServer(int port)
        {
            Url = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (var response = context.Response)
                {
                    try
                    {
                        var request = context.Request;
                        if (request.HttpMethod != "POST" || request.Url.AbsolutePath != Path)
                        {
                            response.StatusCode = 404;
                            continue;
                        }
                        string body;
                        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        {
                            body = reader.ReadToEnd();
                        }
                        var bytes = Encoding.UTF8.GetBytes(Answer(HttpUtility.ParseQueryString(body, Encoding.UTF8)["f.req"]));
                        response.ContentType = "application/json; charset=utf-8";
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception)
                    {
                        response.StatusCode = 400;
                    }
                }
            }
        }

        /// <summary>
        /// f.req is [[["MkEWBc","[[\"text\",\"auto\",\"lang\",...],[]]",null,"generic"]]]: a JSON
        /// string inside JSON. The answer nests the same way, with one [translated,null,original,1]
        /// entry a line, after five nulls.
        /// </summary>
        public string Answer(string freq)
        {
            var call = (object[])((object[])((object[])json.DeserializeObject(freq))[0])[0];
            var query = (object[])((object[])json.DeserializeObject((string)call[1]))[0];
            var text = (string)query[0];
            var lang = (string)query[2];
            var lines = text.Split('\n');
            var entries = lines.Select((line, i) =>
            {
                var original = i < lines.Length - 1 ? line + "\n" : line;
                return new object[] { $"{lang}: {original}", null, original, 1 };
            }).ToArray();
            var inner = json.Serialize(new object[] { null, null, null, null, null, entries });
            return ")]}'\n\n" + json.Serialize(new object[] { new object[] { "wrb.fr", call[0], inner, null, null, null, "generic" } });
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
