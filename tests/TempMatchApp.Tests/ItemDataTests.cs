/*
 * Tests that drive ItemData through matching, cropping, previewing, saving and Exif writing on
 * generated pages, and check the rectangles, pixels and tags that result. MatchAndCrop builds four
 * pages, cuts the template from the first page's ROI, starts the matches, waits on ItemData.Tasks,
 * then calls Calculate; most tests start from its list. SaveImage and WriteExif read
 * SettingData.Instance, so tests set it before saving. The constructor touches WinForms on
 * UiThread before any OpenCV call.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using Xunit;

namespace TempMatchApp.Tests
{
    /// <summary>
    /// Matching, cropping, preview and output through ItemData, SettingData and OpenCV, as Form1 joins them.
    /// </summary>
    public class ItemDataTests
    {
        public ItemDataTests()
        {
            // As in the program, WinForms starts before OpenCV: under Mono it loads GTK 2, and
            // OpenCvSharp's native library GTK 3, which aborts the process when it came first.
            UiThread.Run(Application.DoEvents);
        }

        /// <summary>
        /// Three pages with the mark at known places and one without it, matched against the ROI of the first.
        /// </summary>
        private static List<ItemData> MatchAndCrop(string dir)
        {
            // Only the last page has no mark; it gets an ellipse and is expected to fail matching.
            var marks = new Point?[] { new Point(30, 40), new Point(50, 30), new Point(40, 60), null };
            // The names p0 to p3 become the output file names checked later, such as p0.png and
            // p1.jpg.
            var list = marks.Select((m, i) => new ItemData() { FilePath = TestImages.Page(dir, $"p{i}.png", m) }).ToList();
            list.ForEach(x => x.GetImageSize());
            using (var template = OpenCV.GetRoiBmp(list[0].FilePath, TestImages.Roi))
            {
                // DoTask only starts the matches, so every task must finish before Calculate reads
                // their results.
                ItemData.DoTask(list, template, 0.9);
                Task.WaitAll(ItemData.Tasks.ToArray());
            }
            ItemData.Calculate(list);
            return list;
        }

        [Fact]
        public void MatchAndCrop_GivesEachMarkedPageTheSameCropAroundTheMark()
        {
            var list = MatchAndCrop(TestImages.NewDir());

            Assert.Equal(new[] { "Cropped.", "Cropped.", "Cropped.", "Failed." }, list.Select(x => x.Status));
            // ResRect is the mark's corner minus the 4-pixel border, sized like the ROI: mark (30,
            // 40) gives (26, 36).
            Assert.Equal(new Rectangle(26, 36, 28, 22), list[0].ResRect);
            Assert.Equal(new Rectangle(46, 26, 28, 22), list[1].ResRect);
            Assert.Equal(new Rectangle(36, 56, 28, 22), list[2].ResRect);
            // Left margin 26 (p0), right 154 (p1), top 26 (p1), bottom 94 (p2): 180 x 120.
            Assert.Equal(new Rectangle(0, 10, 180, 120), list[0].CropRect);
            // Each crop is ResRect's corner minus the shared left and top margins: p1 gives (46 -
            // 26, 26 - 26) = (20, 0).
            Assert.Equal(new Rectangle(20, 0, 180, 120), list[1].CropRect);
            Assert.Equal(new Rectangle(10, 30, 180, 120), list[2].CropRect);
            Assert.Equal(Rectangle.Empty, list[3].CropRect);
            // The asserted values pair the low bits with the margins above: p0 sets left, p1 right
            // and top, p2 bottom; the failed page sets none.
            Assert.Equal(new[] { 0x1, 0x2 | 0x4, 0x8, 0 }, list.Select(x => x.Flag & 0xf));
        }

        [Fact]
        public void Matching_FindsTheMarkOfAnOpaquePageWithATemplateThatHasAlpha()
        {
            // A JPEG page is saved at 24 bits a pixel, so it has no alpha channel.
            var item = new ItemData() { FilePath = TestImages.Page(TestImages.NewDir(), "p.jpg", new Point(30, 40), ImageFormat.Jpeg) };
            // GetRoiBmp gives 24 bits a pixel; a new Bitmap of it, 32 with alpha.
            using (var roi = OpenCV.GetRoiBmp(item.FilePath, TestImages.Roi))
            using (var template = new Bitmap(roi))
            {
                // The template has four channels while the page has three, and the match is still
                // expected.
                Assert.True(item.Matching(template, 0.9));
            }
            // The mark sits at (30, 40), so the match lands exactly on the ROI.
            Assert.Equal(TestImages.Roi, item.ResRect);
        }

        [Fact]
        public async Task Preview_CentresTheCropOnTheCanvas()
        {
            var item = MatchAndCrop(TestImages.NewDir())[0];
            using (var bmp = await item.GetImageAsync(220, 160, 0, 0))
            {
                Assert.Equal(new Size(220, 160), bmp.Size);
                // The crop (0, 10) lands at (20, 20), so the mark at (30, 40) lands at (50, 50).
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(51, 51).ToArgb());
                // The notch lies at mark + (4, 3) on the page and so spans (54..59, 53..57) on the
                // canvas.
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(55, 54).ToArgb());
                // (5, 5) lies outside the crop, where the preview canvas is black.
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(5, 5).ToArgb());
            }
            // A missing file gives null rather than an exception.
            Assert.Null(await new ItemData() { FilePath = "missing.png" }.GetImageAsync(10, 10));
        }

        [Fact]
        public void SaveImage_WritesTheCropOnTheCanvasWithTheMarginsFilled()
        {
            var dir = TestImages.NewDir();
            var output = TestImages.NewDir();
            SettingData.Instance = new SettingData() { Format = "PNG", Width = 220, Height = 160, L = 5, T = 5, R = 5, B = 5, BackColor = Color.Red };
            var item = MatchAndCrop(dir)[0];

            item.SaveImage(output, SettingData.Instance);

            using (var bmp = new Bitmap(Path.Combine(output, "p0.png")))
            {
                Assert.Equal(new Size(220, 160), bmp.Size);
                // Both corners fall inside the 5-pixel red margin.
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(2, 2).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(217, 157).ToArgb());
                // (10, 10) lies between the margin and the centred crop, where the output is
                // transparent.
                Assert.Equal(0, bmp.GetPixel(10, 10).A);
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(51, 51).ToArgb());
            }
            // EXIF goes into JPEG files only.
            Assert.False(item.WriteExif(output));

            // Into the source folder as the same format: the source is read before it is replaced.
            item.SaveImage(dir, SettingData.Instance);
            // FilePath now names the replaced file, which has the canvas size.
            using (var bmp = new Bitmap(item.FilePath))
            {
                Assert.Equal(new Size(220, 160), bmp.Size);
            }
        }

        [Fact]
        public void WriteExif_WritesResolutionMakeModelAndCommentIntoTheJpeg()
        {
            var output = TestImages.NewDir();
            SettingData.Instance = new SettingData() { Width = 220, Height = 160, DPI = 300, Make = "Maker", Model = "Model 1", CMT = "a comment" };
            // With the default Format the output is p1.jpg, a JPEG, which WriteExif accepts.
            var item = MatchAndCrop(TestImages.NewDir())[1];
            item.SaveImage(output, SettingData.Instance);

            Assert.True(item.WriteExif(output));

            var path = Path.Combine(output, "p1.jpg");
            var ifd0 = ImageMetadataReader.ReadMetadata(path).OfType<ExifIfd0Directory>().Single();
            var sub = ImageMetadataReader.ReadMetadata(path).OfType<ExifSubIfdDirectory>().Single();
            Assert.Equal("Maker", ifd0.GetString(ExifDirectoryBase.TagMake));
            Assert.Equal("Model 1", ifd0.GetString(ExifDirectoryBase.TagModel));
            Assert.Equal(300, ifd0.GetRational(ExifDirectoryBase.TagXResolution).ToInt32());
            Assert.Equal(300, ifd0.GetRational(ExifDirectoryBase.TagYResolution).ToInt32());
            // Resolution unit 2 means inches.
            Assert.Equal(2, ifd0.GetInt32(ExifDirectoryBase.TagResolutionUnit));
            // The comment reads back without its 8-byte character code.
            Assert.Equal("a comment", sub.GetDescription(ExifDirectoryBase.TagUserComment));
            using (var bmp = new Bitmap(path))
            {
                // Rewriting the Exif segment leaves the image decodable at its size.
                Assert.Equal(new Size(220, 160), bmp.Size);
            }
        }
    }
}
