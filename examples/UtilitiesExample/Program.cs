/*
 * Runs each Utilities helper once and prints what it returns. It first uses the General helpers on
 * a three-item CheckedListBox and prints a GUID, then loads and scales to 64x64 every image path
 * given as an argument. Last come the Translate language lookups and two translations, sent to a
 * local TranslateServer whose URL is put into the static Translate.Domain.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TranslateService;
using Utilities;

namespace UtilitiesExample
{
    /// <summary>
    /// The Utilities library's example: each job called on the input that it is given.
    /// Usage: mono UtilitiesExample.exe [image files...]   (needs a display for the CheckedListBox)
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            #region General
            Console.WriteLine($"GetGuid: {General.GetGuid()}");
            // The list is built but never shown, and it is disposed when the block ends.
            using (var list = new CheckedListBox())
            {
                list.Items.AddRange(new object[] { "red", "green", "blue" });
                list.SetItemChecked(0, true);
                list.SetItemChecked(2, true);
                Console.WriteLine($"GetCheckedObjs: {string.Join(", ", General.GetCheckedObjs(list))}");
                var bits = General.GetChecked(list);
                Console.WriteLine($"GetChecked: {Convert.ToString(bits, 2)}");
                // 0b010 is the value 2; the next line prints the items that are checked after the
                // call.
                General.SetChecked(list, 0b010);
                Console.WriteLine($"SetChecked(010): {string.Join(", ", General.GetCheckedObjs(list))}");
                General.SetDoubleBuffered(list);
                Console.WriteLine("SetDoubleBuffered: done");
            }
            #endregion

            #region ImageData
            foreach (var file in args)
            {
                var data = new ImageData() { FilePath = file };
                // Load takes a callback that receives this ImageData and returns a task; Wait
                // blocks Main until that task ends, and only then are the properties printed.
                data.Load(x => Console.WriteLine($"  loaded part of {x.FileName}")).Wait();
                Console.WriteLine($"{data.FileName}: {data.FileSize}, {data.Width}x{data.Height}, {data.DpiX} dpi {data.Error}");
                // GetImage can return null, and then the second using holds null as well; a using
                // statement accepts null and skips its disposal.
                using (var image = data.GetImage())
                using (var scaled = image == null ? null : ImageData.GetScaleImage(image, new Size(64, 64)))
                {
                    if (scaled != null)
                        Console.WriteLine($"  GetScaleImage to 64x64: {scaled.Width}x{scaled.Height}");
                }
            }
            #endregion

            #region Translate
            Console.WriteLine($"GetLangName(ja): {Translate.GetLangName("ja")}");
            Console.WriteLine($"GetLangCode(French): {Translate.GetLangCode("French")}");
            Console.WriteLine($"GetLangArray: {string.Join(", ", Translate.GetLangArray())}");
            // The stand-in translation service (stubs/TranslateService) on this machine.
            using (var server = new TranslateServer(18765))
            {
                // Translate.Domain is static, so it must point at the server before the calls
                // below, and those calls must run inside this block, before the server is
                // disposed.
                Translate.Domain = server.Url;
                var translate = new Translate() { DstLang = "fr" };
                Console.WriteLine("GetTransText:");
                Console.WriteLine(translate.GetTransText("Title\nThe body line.\nEnd"));
                Console.WriteLine("GetTransText2:");
                Console.WriteLine(translate.GetTransText2("●Greeting\nHello.\n●Farewell\nGoodbye.\n■"));
            }
            #endregion
        }
    }
}
