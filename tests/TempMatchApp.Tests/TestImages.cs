using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;

// SettingData.Instance and ItemData.Tasks are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TempMatchApp.Tests
{
    /// <summary>
    /// Generated scans: a white page with a mark (a black block with a white notch) at a known place.
    /// </summary>
    static class TestImages
    {
        /// <summary>
        /// Points SettingData at the Language and License folders beside the tests: under the test
        /// host, Application.StartupPath is the host's own folder.
        /// </summary>
        public static void UseOutputFolder()
        {
            SettingData.LangDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language");
            SettingData.LicDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "License");
        }

        public static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "tma-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes a 200 x 150 page; with mark, the mark's top-left corner is at mark, else the page
        /// holds a grey ellipse instead.
        /// </summary>
        public static string Page(string dir, string name, Point? mark, ImageFormat format = null, PixelFormat pixels = PixelFormat.Format24bppRgb)
        {
            var path = Path.Combine(dir, name);
            using (var bmp = new Bitmap(200, 150, pixels))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                if (mark is Point p)
                {
                    g.FillRectangle(Brushes.Black, p.X, p.Y, 20, 14);
                    g.FillRectangle(Brushes.White, p.X + 4, p.Y + 3, 6, 5);
                }
                else
                {
                    g.FillEllipse(Brushes.Gray, 60, 40, 50, 30);
                }
                bmp.Save(path, format ?? ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// The ROI that cuts the mark at (30, 40), with a 4-pixel white border, out of a page.
        /// </summary>
        public static Rectangle Roi => new Rectangle(26, 36, 28, 22);
    }

    /// <summary>
    /// The one thread on which the tests use WinForms. Mono's WinForms marshals every await and
    /// BeginInvoke through one control, made on the first thread that uses WinForms, while xunit
    /// runs each test on a thread of its own.
    /// </summary>
    static class UiThread
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        static UiThread()
        {
            new Thread(() =>
            {
                foreach (var action in queue.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true }.Start();
        }

        public static void Run(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
