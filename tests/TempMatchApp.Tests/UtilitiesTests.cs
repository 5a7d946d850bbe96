/*
 * Tests the Utilities library directly: checked-list bit masks, double buffering and GUID text in
 * General; loading, size text and scaling in ImageData; and Translate's language tables and its
 * translation against a local TranslateServer. Control work runs on the shared UI thread, and the
 * translation test uses a fixed port and sets the static Translate.Domain.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TranslateService;
using Utilities;
using Xunit;

namespace TempMatchApp.Tests
{
    /// <summary>
    /// The Utilities library: General, ImageData and Translate (through the stand-in service).
    /// </summary>
    public class UtilitiesTests
    {
        [Fact]
        public void General_CheckedItemsAsBitsAndBack_AndDoubleBuffering()
        {
            UiThread.Run(() =>
            {
                using (var list = new CheckedListBox())
                {
                    list.Items.AddRange(new object[] { "a", "b", "c" });
                    list.SetItemChecked(0, true);
                    list.SetItemChecked(2, true);

                    // Bit i stands for item i, so with items 0 and 2 checked the mask is 0b101.
                    var bits = General.GetChecked(list);
                    Assert.Equal(0b101, bits);
                    Assert.Equal(new object[] { "a", "c" }, General.GetCheckedObjs(list));

                    // SetChecked sets every item from the mask, so items whose bit is clear are
                    // unchecked.
                    General.SetChecked(list, 0b010);
                    Assert.Equal(new object[] { "b" }, General.GetCheckedObjs(list));
                    General.SetChecked(list, bits);
                    Assert.Equal(bits, General.GetChecked(list));

                    General.SetDoubleBuffered(list);
                    Assert.True((bool)typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list));
                }
            });
            Assert.Matches("^[0-9a-f]{32}$", General.GetGuid());
        }

        [Fact]
        public void ImageData_LoadsFileAndImageInfo_OrSetsError()
        {
            var path = TestImages.Page(TestImages.NewDir(), "p.png", null);
            var data = new ImageData() { FilePath = path };
            var calls = 0;
            // On success the callback runs twice and Error stays empty; a missing file sets Error
            // instead of faulting the task.
            data.Load(x => Interlocked.Increment(ref calls)).Wait();
            Assert.Equal((200, 150, new FileInfo(path).Length, 2, ""), (data.Width, data.Height, data.Size, calls, data.Error));
            File.Delete(path);

            var missing = new ImageData() { FilePath = path };
            missing.Load().Wait();
            Assert.NotEmpty(missing.Error);
        }

        [Fact]
        public void ImageData_SizeTextStepsAtTwoThousandFortyEight()
        {
            // Under 2048 the size is shown in bytes, as Byte for 0; 3072 gives 3 KB, and 2 << 20
            // (2,097,152 bytes) gives 2 MB.
            Assert.Equal("0.00 Byte", new ImageData() { Size = 0 }.GetSizeText());
            Assert.Equal("2,047.00 Bytes", new ImageData() { Size = 2047 }.GetSizeText());
            Assert.Equal("3.00 KB", new ImageData() { Size = 3072 }.GetSizeText());
            Assert.Equal("2.00 MB", new ImageData() { Size = 2L << 20 }.GetSizeText());
        }

        [Fact]
        public void ImageData_ScalesALargeImageByTheFitTimesRate_AndKeepsOneThatFits()
        {
            using (var large = new Bitmap(400, 300))
            using (var scaled = ImageData.GetScaleImage(large, new Size(100, 100)))
            {
                // The fit factor is min(100/400, 100/300) = 0.25; times 1.5 that gives 150 x
                // 112.5, cut to 112. An image already within the size comes back as the same
                // object.
                Assert.Equal(new Size(150, 112), scaled.Size);
                Assert.Same(large, ImageData.GetScaleImage(large, new Size(400, 300)));
            }
        }

        [Fact]
        public void Translate_LanguageNamesAndCodes()
        {
            // Unknown codes fall back to English, and unknown names to en.
            Assert.Equal("Japanese", Translate.GetLangName("ja"));
            Assert.Equal("English", Translate.GetLangName("xx"));
            Assert.Equal("fr", Translate.GetLangCode("French"));
            Assert.Equal("en", Translate.GetLangCode("Klingon"));
            Assert.Contains("Urdu", Translate.GetLangArray());
            Assert.DoesNotContain("Zulu", Translate.GetLangArray());
        }

        [Fact]
        public void Translate_BlockKeepsFirstAndLastLines_SectionsAreTranslated_AndTheCacheIsUsedWhenAsked()
        {
            using (var server = new TranslateServer(18766))
            {
                Translate.Domain = server.Url;
                var translate = new Translate() { DstLang = "de" };

                // Only the lines between the first and the last are translated; quotes, $1 and
                // tabs survive, and lines may come back joined by CRLF, hence the Replace.
                var block = translate.GetTransText("Head\nOne \"quoted\" for $1\nTwo\tthree\nTail");
                Assert.Equal("Head\nde: One \"quoted\" for $1\nde: Two\tthree\nTail", block.Replace("\r\n", "\n"));
                Assert.Equal("de: One line", translate.GetTransText("One line"));

                // In sections, the ● lines and the line between them are translated, and the final
                // ■ line is kept.
                var sections = translate.GetTransText2("●First\nSecond\n●Third\n■");
                Assert.Equal("de: ●First\nde: Second\nde: ●Third\n■", sections.Replace("\r\n", "\n"));

                // The cache is static. Clearing it makes both of the next calls reach the server,
                // and passing true has their results stored and reused.
                Translate.Cache.Clear();
                Assert.Equal("A\nde: B\nC", translate.GetTransText("A\nB\nC", true).Replace("\r\n", "\n"));
                Assert.Equal("X\nde: Y\nZ", translate.GetTransText("X\nY\nZ", true).Replace("\r\n", "\n"));
            }
            // With the service gone, only a cached text still comes back translated.
            var cached = new Translate() { DstLang = "de" };
            Assert.Equal("A\nde: B\nC", cached.GetTransText("A\nB\nC", true).Replace("\r\n", "\n"));
            // Without true the cache is not used, and with no server the input comes back
            // unchanged.
            Assert.Equal("A\nB\nC", cached.GetTransText("A\nB\nC"));
        }
    }
}
