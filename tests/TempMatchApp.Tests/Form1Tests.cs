/*
 * Drives the main window end to end on the shared UI thread. Six generated files are listed,
 * matched against the template page a.jpg, cropped and saved, and a threshold changed at the end
 * must be in the settings file after the window closes. Settings are written to a fresh temporary
 * XML file first, so the window starts from a known folder, template, output folder, language and
 * ROI. Each toolbar click is followed by polling the bound item list or the output folder while
 * messages are pumped.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TempMatchApp.Tests
{
    /// <summary>
    /// The main window under Xvfb: start, listing, matching, cropping, output and the settings kept at close.
    /// </summary>
    public class Form1Tests
    {
        public Form1Tests()
        {
            TestImages.UseOutputFolder();
        }

        /// <summary>
        /// Polls every 20 ms for up to 20 seconds, running Application.DoEvents so continuations
        /// the form posts to its synchronization context can run; the last Assert turns a timeout
        /// into a failure instead of a hang.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        [Fact]
        public void Window_ListsMatchesCropsSavesAndKeepsItsSettings()
        {
            var dir = TestImages.NewDir();
            var output = TestImages.NewDir();
            TestImages.Page(dir, "a.jpg", new Point(30, 40), ImageFormat.Jpeg);
            TestImages.Page(dir, "b.jpg", new Point(50, 30), ImageFormat.Jpeg);
            TestImages.Page(dir, "c.jpg", null, ImageFormat.Jpeg);
            // Four channels against the template's three: matched without the alpha.
            TestImages.Page(dir, "d.png", new Point(40, 60), ImageFormat.Png, PixelFormat.Format32bppArgb);
            File.WriteAllText(Path.Combine(dir, "e.txt"), "no image");
            // Narrower and taller than the template: OpenCV refuses the pair.
            using (var strip = new Bitmap(10, 100))
                strip.Save(Path.Combine(dir, "f.png"), ImageFormat.Png);
            var roi = TestImages.Roi;
            // A new temporary file, so no other Settings.xml is read or overwritten.
            SettingData.XmlFile = Path.Combine(TestImages.NewDir(), "Settings.xml");
            SettingData.Serialize(SettingData.XmlFile, new SettingData()
            {
                DirPath = dir, TmpPath = Path.Combine(dir, "a.jpg"), TgtPath = output, Language = "Japanese",
                X = roi.X, Y = roi.Y, W = roi.Width, H = roi.Height, Width = 220, Height = 160,
            });

            UiThread.Run(() =>
            {
                // As under Application.Run, the window's awaits come back to its own thread.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                using (var form = new Form1())
                {
                    form.Show();
                    var grid = (DataGridView)form.Controls.Find("dataGridView1", true).Single();
                    var tools = (ToolStrip)form.Controls.Find("toolStrip1", true).Single();
                    var items = (BindingList<ItemData>)grid.DataSource;
                    // The list fills asynchronously, so the test waits until all six items are in
                    // and GetFlag(0x1100, true) holds for each.
                    WaitFor(() => items.Count == 6 && items.All(x => x.GetFlag(0x1100, true)));

                    // e.txt cannot be opened, so its width stays 0; the Japanese settings give the
                    // button text 保存.
                    Assert.Equal(new[] { 200, 200, 200, 200, 0, 10 }, items.Select(x => x.Width));
                    Assert.Equal("Can't Open File.", items[4].Status);
                    Assert.Equal("保存", tools.Items["btnSave"].Text);
                    Assert.NotNull(((PictureBox)form.Controls.Find("pictureBoxRoi", true).Single()).Image);

                    tools.Items["btnMatch"].PerformClick();
                    WaitFor(() => items.All(x => x.Status != string.Empty));
                    // a, b and d hold the mark, c has none, e keeps its open error, and f's
                    // refusal shows as Error. with its text kept in Error.
                    Assert.Equal(new[] { "Cropped.", "Cropped.", "Failed.", "Cropped.", "Can't Open File.", "Error." }, items.Select(x => x.Status));
                    Assert.NotEmpty(items[5].Error);

                    tools.Items["btnSave"].PerformClick();
                    WaitFor(() => Directory.GetFiles(output).Length == 3);
                    // d.png is written out as d.jpg.
                    Assert.Equal(new[] { "a.jpg", "b.jpg", "d.jpg" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(x => x));

                    // Closing the form writes SettingData.Instance to XmlFile, which is read back
                    // once the UI thread is done.
                    SettingData.Instance.Threshold = 77;
                    form.Close();
                }
            });
            Assert.Equal(77, SettingData.Deserialize(SettingData.XmlFile).Threshold);
        }
    }
}
