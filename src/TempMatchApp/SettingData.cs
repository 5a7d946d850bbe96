/*
 * Holds the application's settings in one shared instance, saves them as XML beside the
 * executable, and translates UI text using per-language line files. Settings.xml is written and
 * read with XmlSerializer on a worker task; a failed load leaves Instance unchanged and returns
 * fresh defaults. SetLanguage must run before any translation: it caches the Japanese and English
 * tables and loads the current one. GetMessage and GetText then replace line i of a source table
 * with line i of the target table. SetControl walks a control tree and remembers each original
 * text in Tag, so later language switches translate from the original.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace TempMatchApp
{
    public class SettingData
    {
        /// <summary>
        /// The shared settings object; the parameterless Deserialize replaces it after a successful
        /// load.
        /// </summary>
        public static SettingData Instance = new SettingData();
        public static string XmlFile = Path.Combine(Application.StartupPath, "Settings.xml");
        public static string LangDir = Path.Combine(Application.StartupPath, "Language");
        public static string LicDir = Path.Combine(Application.StartupPath, "License");

        public string DirPath { get; set; } = string.Empty;
        public string TgtPath { get; set; } = string.Empty;
        public string TmpPath { get; set; } = string.Empty;
        public string Language { get; set; } = "English";
        public string Format { get; set; } = "JPEG";
        public int Quality { get; set; } = 95;
        public int Threshold { get; set; } = 90;
        public int Width { get; set; } = 4960;
        public int Height { get; set; } = 7015;
        public int SizeX { get; set; } = 210; // width
        public int SizeY { get; set; } = 297; // height
        public int DPI { get; set; } = 600;
        public int X { get; set; } = 237;
        public int Y { get; set; } = 160;
        public int W { get; set; } = 118;
        public int H { get; set; } = 80;
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }

        /// <summary>
        /// Margins subtracted from Width and Height to form Fill; they default to zero, which makes
        /// Fill the whole Width by Height area.
        /// </summary>
        public int L { get; set; }
        public int T { get; set; }
        public int R { get; set; }
        public int B { get; set; }

        public int ColorA { get; set; } = 255;
        public int ColorR { get; set; } = 255;
        public int ColorG { get; set; } = 255;
        public int ColorB { get; set; } = 255;
        /// <summary>
        /// Only ColorA to ColorB are written to XML, because this property is skipped, so the color
        /// survives a save through those four integers.
        /// </summary>
        [XmlIgnore()]
        public Color BackColor { get => GetColor(); set => SetColor(value); }

        public bool Transparent { get; set; }

        /// <summary>
        /// With the defaults 210 and 297, Vertical is true; equal sizes make both Vertical and
        /// Horizontal false.
        /// </summary>
        public bool Vertical => SizeY > SizeX;
        public bool Horizontal => SizeY < SizeX;
        public Point Offset => new Point(OffsetX, OffsetY);
        public Rectangle ROI => new Rectangle(X, Y, W, H);
        public Rectangle Fill => new Rectangle(L, T, fillW, fillH);
        /// <summary>
        /// Example: Width 4960 with L 10 and R 20 gives a fill width of 4960 - 30 = 4930.
        /// </summary>
        int fillW => Width - (L + R);
        int fillH => Height - (T + B);

        // for exif
        public bool IsExif { get; set; } = true;
        public bool IsResolution { get; set; } = true;
        public bool IsMake { get; set; } = true;
        public bool IsModel { get; set; } = true;
        public bool IsCMT { get; set; } = true;
        public string Make { get; set; } = "frost.works";
        public string Model { get; set; } = "TempMatchApp";
        public string CMT { get; set; } = string.Empty;

        /// <summary>
        /// 複製
        /// </summary>
        /// <returns></returns>
        public SettingData Clone() => MemberwiseClone() as SettingData;

        /// <summary>
        /// 色取得
        /// </summary>
        /// <returns></returns>
        public Color GetColor()
        {
            // Color.FromArgb throws when a component lies outside 0 to 255, for example ColorR =
            // 300; White is returned instead.
            try
            {
                return Color.FromArgb(ColorA, ColorR, ColorG, ColorB);
            }
            catch
            {
                return Color.White;
            }
        }
        /// <summary>
        /// 色設定
        /// </summary>
        /// <param name="color"></param>
        public void SetColor(Color color)
        {
            try
            {
                // Alpha is not copied, so ColorA keeps its value whatever alpha the passed color
                // has.
                ColorR = color.R;
                ColorG = color.G;
                ColorB = color.B;
            }
            catch { }
        }
        /// <summary>
        /// Language tables: each holds the lines of one Language folder file, and a line's index
        /// pairs it with the same index in every other table.
        /// </summary>
        string[] jpnLines;
        string[] engLines;
        string[] curLines;
        /// <summary>
        /// 言語テーブル設定
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public bool SetLanguage(string language)
        {
            // Japanese and English are loaded once and kept, since they are the default source
            // tables of GetMessage and GetText; the current table is reread on every call.
            if (jpnLines == null)
            {
                jpnLines = ReadLines("Japanese");
            }
            if (engLines == null)
            {
                engLines = ReadLines("English");
            }
            curLines = ReadLines(language);
            // False when the file is missing, unreadable or empty, since ReadLines then gives an
            // empty array.
            return curLines.Length > 0;
        }
        /// <summary>
        /// 言語リストを取得
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public string[] GetLines(string language)
        {
            if (language.Equals("Japanese")
                && jpnLines != null)
            {
                return jpnLines;
            }
            if (language.Equals("English")
                && engLines != null)
            {
                return engLines;
            }
            // Any language other than Japanese or English, or one whose table is not loaded yet,
            // yields curLines, whatever language SetLanguage last loaded; before the first
            // SetLanguage call this is null.
            return curLines;
        }
        /// <summary>
        /// 指定言語リストを取得
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public string[] ReadLines(string language)
        {
            try
            {
                // A missing file gives an empty array, so a language without a file translates
                // nothing.
                return File.ReadAllLines(Path.Combine(LangDir, $"{language}.txt"), Encoding.UTF8);
            }
            catch
            {
                return new string[0];
            }
        }
        /// <summary>
        /// オープンソースライセンス取得
        /// </summary>
        /// <param name="type"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public string GetLicense(int type, string language)
        {
            try
            {
                // Type 1 selects Apache2.txt; every other value selects MIT.txt.
                var fileName = type == 1 ? "Apache2" : "MIT";
                var src = File.ReadAllText(Path.Combine(LicDir, $"{fileName}.txt"), Encoding.UTF8);

                var curLang = GetLicense(src, language);
                // For any other language, the English section is appended after a separator line,
                // so the original text appears below the translation.
                if (language.Equals("English"))
                {
                    return curLang;
                }
                else
                {
                    var engLang = GetLicense(src, "English");
                    return $"{curLang}\r\n\r\n--- < ORIGINAL > ------\r\n{engLang}";
                }
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 指定言語のライセンスを取得
        /// </summary>
        /// <param name="src"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public string GetLicense(string src, string language)
        {
            // Sections are written as <Key>text<End>, and the lazy groups stop at the first <End>.
            // For "<Japanese>A<End><English>B<End>", the keys are Japanese and English with texts
            // A and B. Keys are compared exactly, and if none matches, the whole file is returned.
            var matches = Regex.Matches(src, @"<(.+?)>((?:.|\n)+?)<End>");
            foreach (Match match in matches)
            {
                var key = match.Groups[1].Value;
                var lic = match.Groups[2].Value;
                if (key.Equals(language))
                {
                    return lic;
                }
            }
            return src;
        }
        /// <summary>
        /// 言語へ変更
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public string GetMessage(string msg)
        {
            try
            {
                // Falls back to the untouched message when translation throws, for example when
                // curLines is still null because SetLanguage has not run.
                return GetMessage(msg, Language);
            }
            catch
            {
                return msg;
            }
        }
        /// <summary>
        /// 言語へ変更
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="to"></param>
        /// <param name="from"></param>
        /// <returns></returns>
        public string GetMessage(string msg, string to, string from = "Japanese")
        {
            var fromLines = GetLines(from);
            var toLines = GetLines(to);

            var target = msg;
            // Only as many lines as the shorter table holds are used, so extra lines in either
            // file are ignored. Each replacement works on the previous result, and a source line
            // matches anywhere inside the message, not only as the whole text.
            for (int i = 0; i < fromLines.Length && i < toLines.Length; i++)
            {
                // Every regex character in a language line is escaped, so it matches as written.
                var fromOne = Regex.Escape(fromLines[i]);
                target = Regex.Replace(target, fromOne, toLines[i]);
            }
            // An empty result falls back to the original message.
            return string.IsNullOrEmpty(target) ? msg : target;
        }

        /// <summary>
        /// ツールチップ取得
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public string GetToolTip(string language)
        {
            try
            {
                var src = File.ReadAllText(Path.Combine(LangDir, $"ToolTip.txt"), Encoding.UTF8);
                // Captures the text between a <language> line and the next <End> line, with either
                // line ending; a missing section gives an empty string, because Groups[1] of a
                // failed match is empty.
                var match = Regex.Match(src, @"<" + language + @">\r?\n((?:.|\n)+?)\r?\n<End>");
                return match.Groups[1].Value;
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 言語へ変更
        /// </summary>
        /// <param name="ctrl"></param>
        public void SetControl(Control ctrl)
        {
            // NumericUpDown is skipped as a whole, so its number is never treated as text; the
            // check is on the exact type, so subclasses are still walked.
            if (ctrl.GetType().Equals(typeof(NumericUpDown)))
            {
                return;
            }
            else if (ctrl is ToolStrip items)
            {
                // A ToolStrip's items are not controls, so they are translated through SetItem
                // rather than by recursing into Controls.
                foreach (ToolStripItem item in items.Items)
                {
                    SetItem(item);
                }
            }
            else
            {
                foreach (Control item in ctrl.Controls)
                {
                    SetControl(item);
                }
            }
            // The control's own text is translated after its children.
            SetChild(ctrl);
        }
        /// <summary>
        /// 言語へ変更
        /// </summary>
        /// <param name="ctrl"></param>
        public void SetChild(Control ctrl)
        {
            var target = ctrl.Text;
            // On the first visit the current text is stored in Tag as the original; later visits
            // translate from Tag. Switching language twice therefore starts again from the
            // original English, not from text already translated.
            if (ctrl.Tag == null || ctrl.Tag == "")
            {
                ctrl.Tag = ctrl.Text;
            }
            else
            {
                target = ctrl.Tag.ToString();
            }
            ctrl.Text = GetText(target);
        }
        /// <summary>
        /// 言語へ変更
        /// </summary>
        /// <param name="ctrl"></param>
        public void SetItem(ToolStripItem ctrl)
        {
            var target = ctrl.Text;
            // Same Tag scheme as SetChild, applied to tool strip items.
            if (ctrl.Tag == null || ctrl.Tag == "")
            {
                ctrl.Tag = ctrl.Text;
            }
            else
            {
                target = ctrl.Tag.ToString();
            }
            ctrl.Text = GetText(target);
        }
        /// <summary>
        /// 言語へ変更
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public string GetText(string msg)
        {
            try
            {
                return GetText(msg, Language);
            }
            catch
            {
                return msg;
            }
        }
        /// <summary>
        /// 言語へ変更
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="to"></param>
        /// <param name="from"></param>
        /// <returns></returns>
        public string GetText(string msg, string to, string from = "English")
        {
            var fromLines = GetLines(from);
            var toLines = GetLines(to);

            var target = msg;
            for (int i = 0; i < fromLines.Length && i < toLines.Length; i++)
            {
                var fromOne = Regex.Escape(fromLines[i]);
                // The pattern must cover the whole text, keeping leading spaces and colons and
                // trailing spaces, colons, digits and dots. If line i is "Quality" and the target
                // line is T, "  Quality: 95" becomes "  T: 95", while "Quality setting" is left
                // unchanged.
                target = Regex.Replace(target, $"^([\\s:]*){fromOne}([\\s:\\d\\.]*)$", $"$1{toLines[i]}$2");
            }
            return string.IsNullOrEmpty(target) ? msg : target;
        }
        /// <summary>
        /// 設定保存
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> Serialize()
        {
            try
            {
                // The file write runs on a worker task, and any exception, such as an unwritable
                // folder, becomes false.
                return await Task.Run(() => Serialize(XmlFile, Instance));
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 設定読込
        /// </summary>
        /// <returns></returns>
        public static async Task<SettingData> Deserialize()
        {
            try
            {
                // Instance is replaced only on success; on failure the caller gets new defaults
                // while Instance keeps its previous value.
                return Instance = await Task.Run(() => Deserialize(XmlFile));
            }
            catch (Exception)
            {
                return new SettingData();
            }
        }
        /// <summary>
        /// 設定保存
        /// </summary>
        /// <param name="file"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool Serialize(string file, SettingData data)
        {
            var ts = new Type[] { };
            // No extra types are passed. XmlSerializer writes only public read-write properties,
            // so ROI, Fill, Offset, BackColor and the private language tables are left out.
            var serializer = new XmlSerializer(typeof(SettingData), ts);
            // The file is overwritten rather than appended to, and it is encoded as UTF-8.
            using (StreamWriter sw = new StreamWriter(file, false, Encoding.UTF8))
            {
                serializer.Serialize(sw, data);
                return true;
            }
        }
        /// <summary>
        /// 設定読込
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static SettingData Deserialize(string file)
        {
            var ts = new Type[] { };
            var serializer = new XmlSerializer(typeof(SettingData), ts);
            using (StreamReader sr = new StreamReader(file, Encoding.UTF8))
            {
                // Properties missing from the file keep their initializer defaults, because the
                // serializer constructs the object before filling it.
                return serializer.Deserialize(sr) as SettingData;
            }
        }
    }
}
