/*
 * Checks SettingData mostly without a real window: a round trip through an XML file, what a
 * missing file gives, switching control texts between Japanese and English, message and help text
 * lookup, and the licence texts.
 */
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace TempMatchApp.Tests
{
    /// <summary>
    /// Settings kept in Settings.xml, the language tables, the help text and the licences.
    /// </summary>
    public class SettingDataTests
    {
        public SettingDataTests()
        {
            TestImages.UseOutputFolder();
        }

        [Fact]
        public async Task Settings_AreWrittenAndReadBack_AndAMissingFileKeepsTheInstance()
        {
            var file = Path.Combine(TestImages.NewDir(), "Settings.xml");
            var data = new SettingData() { DirPath = "/in", Threshold = 80, X = 1, W = 9, OffsetX = -3, R = 7, BackColor = Color.FromArgb(10, 20, 30), Format = "PNG", Quality = 50, CMT = "c", IsMake = false, Language = "Japanese" };

            Assert.True(SettingData.Serialize(file, data));
            var read = SettingData.Deserialize(file);

            Assert.Equal(("/in", 80, 1, 9, -3, 7, "PNG", 50, "c", false, "Japanese"),
                (read.DirPath, read.Threshold, read.X, read.W, read.OffsetX, read.R, read.Format, read.Quality, read.CMT, read.IsMake, read.Language));
            // A colour made from RGB comes back with full alpha.
            Assert.Equal(Color.FromArgb(255, 10, 20, 30), read.BackColor);

            // With XmlFile pointing at a file that does not exist, the async Deserialize still
            // returns settings, here with Threshold 90, and leaves the current Instance as it was.
            var kept = SettingData.Instance = data;
            SettingData.XmlFile = file + ".missing";
            Assert.Equal(90, (await SettingData.Deserialize()).Threshold);
            Assert.Same(kept, SettingData.Instance);
        }

        [Fact]
        public void Language_SwitchesControlTextsBothWaysAndTranslatesMessages()
        {
            var stgs = new SettingData() { Language = "Japanese" };
            UiThread.Run(() =>
            {
                using (var form = new Form())
                {
                    var tools = new ToolStrip();
                    tools.Items.Add("Save");
                    var button = new Button() { Text = "Match" };
                    form.Controls.Add(tools);
                    form.Controls.Add(button);

                    // SetLanguage loads the named language's table and reports success; SetControl
                    // then rewrites the texts of ToolStrip items as well as those of ordinary
                    // controls.
                    Assert.True(stgs.SetLanguage(stgs.Language));
                    stgs.SetControl(form);
                    Assert.Equal(("保存", "マッチング"), (tools.Items[0].Text, button.Text));

                    // Switching back must restore the English texts on the same controls.
                    stgs.Language = "English";
                    stgs.SetLanguage(stgs.Language);
                    stgs.SetControl(form);
                    Assert.Equal(("Save", "Match"), (tools.Items[0].Text, button.Text));
                }
            });
            // With English loaded, GetMessage takes the Japanese message text and returns the
            // English one; GetToolTip picks the help text by language name.
            Assert.Equal("The output folder does not exist.", stgs.GetMessage("出力フォルダが存在しません。"));
            Assert.Contains("テンプレート", stgs.GetToolTip("Japanese"));
            Assert.StartsWith("1. Folder", stgs.GetToolTip("English"));
        }

        [Fact]
        public void License_GivesTheEnglishBlock_AndAppendsTheOriginalForOtherLanguages()
        {
            var stgs = new SettingData();

            // Index 1 is the Apache licence. For English only the English block comes back,
            // without its <English> marker, while for Japanese the original text is appended after
            // the ORIGINAL separator.
            var apache = stgs.GetLicense(1, "English");
            Assert.Contains("Apache License", apache);
            Assert.DoesNotContain("<English>", apache);
            var mit = stgs.GetLicense(0, "Japanese");
            Assert.Contains("--- < ORIGINAL > ------", mit);
            Assert.Contains("MIT License", mit);
        }
    }
}
