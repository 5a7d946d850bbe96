/*
 * Keeps one source image's state through a batch run. GetImageSize fills Width and Height, and
 * Matching (run in parallel by DoTask) stores the template hit in ResRect. Calculate then derives
 * a common CropRect for all matched items, and SaveImage followed by WriteExif writes the framed
 * output. Progress is kept in the Flag bits, which GetStatus turns into text, so each step relies
 * on the earlier ones having filled these fields.
 */
using ExifLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static TempMatchApp.SettingData;
using Encoder = System.Drawing.Imaging.Encoder;

namespace TempMatchApp
{
    /// <summary>
    /// 登録したイメージの情報
    /// </summary>
    public class ItemData
    {
        #region パラメーター
        public string FilePath { get; set; } = String.Empty;
        public string FileDir { get { return Path.GetDirectoryName(FilePath); } }
        public string FileName { get { return Path.GetFileName(FilePath); } }
        public string Error { get; set; } = String.Empty;
        /// <summary>
        /// Besides the listed bits, 0x100 means GetImageSize read the file, and 0x10 set together
        /// with 0x200 marks a successful match.
        /// </summary>
        public int Flag { get; set; }
        //   0x1   Tleft
        //   0x2   Tright
        //   0x4   Ttop
        //   0x8   Tbottom
        //   0x200 調査済み
        //   0x400 判定済み
        //   0x1000エラー発生
        public string Status
        {
            // Always derived from Flag; assignments are discarded.
            get { return GetStatus(Flag); }
            set { }
        }
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// Where the template matched in this image: the top-left of the hit, with the template's
        /// size. Matching sets it and Calculate reads it.
        /// </summary>
        public Rectangle ResRect = Rectangle.Empty;
        public int ResX { get { return ResRect.X; } }
        public int ResY { get { return ResRect.Y; } }
        public int ResW { get { return ResRect.Width; } }
        public int ResH { get { return ResRect.Height; } }

        /// <summary>
        /// Set by Calculate; a zero width or height makes GetOffsetPoint use the whole image
        /// instead.
        /// </summary>
        public Rectangle CropRect = Rectangle.Empty;
        public int CropX { get { return CropRect.X; } }
        public int CropY { get { return CropRect.Y; } }
        public int CropW { get { return CropRect.Width; } }
        public int CropH { get { return CropRect.Height; } }
        #endregion

        #region Statusの取得
        /// <summary>
        /// Status取得
        /// </summary>
        /// <param name="any">trueでOR判定、falseでAND判定</param>
        public bool GetFlag(int mask, bool any = false)
        {
            //ANDの場合は、srcにmaskに指定した値が含まれているか。
            if (!any)
                return ((Flag & mask) >= mask);
            //ORの場合は、srcにflagに指定した値で1になっている値があるか。
            return ((Flag & mask) != 0);
        }

        /// <summary>
        /// The checks run from most to least severe and the first hit wins, so Flag 0x610 gives
        /// "Cropped." and 0x1200 gives "Can't Open File.". Success needs both bits of 0x210.
        /// </summary>
        public string GetStatus(int flag)
        {
            //ファイルが開けなかった場合
            if (GetFlag(0x1000, false))
                return "Can't Open File.";
            //エラーが設定されている場合
            if (GetFlag(0xf000, true))
                return "Error.";
            //トリミングが設定されている場合
            if (GetFlag(0x400, false))
                return "Cropped.";
            //マッチングに成功した場合
            if (GetFlag(0x210, false))
                return "Successful.";
            // Reached when 0x200 is set without 0x10, that is, when no hit reached the threshold.
            if (GetFlag(0x200, false))
                return "Failed.";
            return string.Empty;
        }
        #endregion

        #region エラーフラグのクリア
        /// <summary>
        /// エラーフラグのクリア
        /// </summary>
        public int ClearError(int clearMask = 0xffff)
        {
            Error = String.Empty;
            // Only bits set in clearMask survive; the default 0xffff drops everything above bit
            // 15. Returns the new Flag.
            return (Flag &= clearMask);
        }
        #endregion

        public delegate void UpdateData(ItemData data);

        #region 基本画像情報の取得
        public Size GetImageSize(UpdateData update = null)
        {
            try
            {
                // Image.FromFile keeps the file locked until it is disposed, so the image is
                // released before returning.
                using (var image = Image.FromFile(FilePath))
                {
                    Width = image.Width;
                    Height = image.Height;
                    Flag |= 0x100;  //基本情報が取得できた
                    return image.Size;
                }
            }
            catch
            {
                // Any exception, such as a missing or unsupported file, ends here; bit 0x1000
                // makes GetStatus report the file as unopenable.
                Width = Height = 0;
                Flag |= 0x1000; //ファイルがサポートされていない
                return Size.Empty;
            }
            finally 
            { 
                 // Runs on both paths after Flag is updated, so the callback sees the final state.
                 update?.Invoke(this);
            }    
        }
        #endregion

        #region 画像を取得する
        /// <summary>
        /// 出力ファイル名を取得
        /// </summary>
        public string GetFilePath(string dir)
        {
            // Format "JPEG" with dir "out" and source "a/b.png" gives "out/b.jpg".
            var ext = stgs.Format.ToLower();
            if (ext.Equals("jpeg"))
                ext = "jpg";
            return Path.ChangeExtension(Path.Combine(dir,FileName), ext);
        }
        
        #region サイズ変更したBitmapを取得
        public Task<Bitmap> GetImageAsync(int w, int h, int x = 0, int y = 0)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Any failure yields null rather than a faulted task, so callers must check
                    // for null.
                    return GetImage(w, h, x, y);
                }
                catch
                {
                    return null;
                }
            });
        }
        #endregion

        #region イメージ取得
        /// <summary>
        /// Draws the whole source unscaled onto a black w×h canvas at GetOffsetPoint. Width and
        /// Height from GetImageSize size the source rectangle. The caller disposes the result.
        /// </summary>
        public Bitmap GetImage(int w, int h, int x, int y)
        {
            using (var image = Image.FromFile(FilePath))
            {
                var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
                var offset = GetOffsetPoint(w, h, x, y);
                using (var g = Graphics.FromImage(bmp))
                {
                    using (var brush = new SolidBrush(Color.Black))
                    {
                        g.FillRectangle(brush, new Rectangle(0, 0, w, h));
                    }
                    var srcRect = new Rectangle(0, 0, Width, Height);
                    var dstRect = new Rectangle(offset, srcRect.Size);
                    g.DrawImage(image, dstRect, srcRect, GraphicsUnit.Pixel);
                    return bmp;
                }
            }
        }
        #endregion
        public Point GetOffsetPoint(SettingData data, float scale = 1.0f)
        {
            return GetOffsetPoint(data.Width, data.Height, data.OffsetX, data.OffsetY);
        }
        public Point GetOffsetPoint(int w, int h, int x, int y)
        {
            int cw = (CropW == 0) ? Width : CropW;
            int ch = (CropH == 0) ? Height : CropH;
            // Centres the crop area on the canvas and shifts it by the offset. Example: w 800,
            // crop 600 wide at CropX 50, x 10 gives 100 − 50 + 10 = 60, so the crop's left edge
            // lands at 110.
            int sx = (w - cw) / 2 - CropX + x;
            int sy = (h - ch) / 2 - CropY + y;
            return new Point(sx, sy);
        }
        #endregion

        #region マッチング



        //マッチ判定指定を行って迫切り抜き判定
        public bool Matching(Bitmap template, double threshold)
        {
            var ret = OpenCV.CvTemplateMatching(FilePath, template, threshold, out Rectangle rectangle);
            ResRect = rectangle;
            // ResRect is overwritten even on failure, with an empty rectangle. 0x210 means checked
            // and matched, 0x200 means checked only.
            Flag |= ret ? 0x210 : 0x200;
            return ret;
        }
        #endregion

        #region 切り抜き範囲の計算
        //リストから切り抜き画像の矩形を決める。
        public static void Calculate(List<ItemData> list)
        {
            //エラーを取り除く
            list = list.Where(x => x.GetFlag(0x210)).ToList();
            if (list == null || list.Count == 0)
                return;
            // tx and ty are the smallest distances from the match's left edge to the left and
            // right borders across all items, and rx and ry do the same vertically. A tx + ty by
            // rx + ry crop placed at ResX − tx, ResY − rx therefore fits inside every image.
            int tx = list.Min(x => x.ResX);
            int ty = list.Min(x => x.Width - x.ResX);
            int rx = list.Min(x => x.ResY);
            int ry = list.Min(x => x.Height - x.ResY);
            // Example: two 1000-wide images with ResX 100 and 300 give tx 100, ty min(900, 700) =
            // 700 and w 800, so the crops span 0–800 and 200–1000.
            int w = ty + tx;
            int h = ry + rx;
            foreach (var item in list)
            {
                // Edge bits mark items whose margin set a bound, so their crop touches that
                // border.
                if (item.ResX <= tx)
                    item.Flag |= 0x1;
                if (item.ResY <= rx)
                    item.Flag |= 0x4;
                if (item.Width - item.ResX <= ty)
                    item.Flag |= 0x2;
                if (item.Height - item.ResY <= ry)
                    item.Flag |= 0x8;
                int sx = item.ResX - tx;
                int sy = item.ResY - rx;
                item.CropRect = new Rectangle(sx, sy, w, h);
                // Unmatched items were filtered out and keep their old CropRect, without 0x400.
                item.Flag |= 0x400;
            }
        }
        #endregion

        #region タスクの実行と操作
        /// <summary>
        /// Shared by all items; DoTask refills it with one task per item, in list order.
        /// </summary>
        public static List<Task<bool>> Tasks = new List<Task<bool>>();
        private static CancellationTokenSource cts = new CancellationTokenSource();

        public static void DoTask(List<ItemData> list, Bitmap template, double threshold)
        {
            Tasks.Clear();
            // A fresh source keeps an earlier Cancel from blocking this batch. The token only
            // stops tasks that have not started; a running Matching call still completes.
            cts = new CancellationTokenSource();
            foreach (var data in list)
            {
                var task = Task.Run(() =>
                {
                    return data.Matching(template, threshold);
                }, cts.Token);
                Tasks.Add(task);
            }
        }

        public static void Cancel()
        {
            // Awaiting a task that was cancelled before it started throws.
            cts.Cancel();
        }
        #endregion

        #region WriteExif
        /// <summary>
        /// Field initializers run at construction, so GetFilePath can use stgs even though it is
        /// declared here.
        /// </summary>
        private SettingData stgs = SettingData.Instance;
        public bool WriteExif(string dir)
        {
            try
            {
                var path = GetFilePath(dir);
                return WriteExif(stgs, path);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public bool WriteExif(SettingData data, string path)
        {
            var ret = false;
            if (!data.IsExif) return false;
            // The output must already exist, so this runs after SaveImage.
            var imageFile = ImageFile.FromFile(path);
            // The file is rewritten only when some tag group is enabled, yet true is returned
            // whenever IsExif is set.
            ret |= data.IsResolution;
            if (data.IsResolution)
            {
                var val = (UInt32)data.DPI;
                // DPI is stored as the rational DPI/1 on both axes; ResolutionUnit 2 means inches
                // in EXIF.
                imageFile.Properties.Set(new ExifURational(ExifTag.XResolution, val, 1));
                imageFile.Properties.Set(new ExifURational(ExifTag.YResolution, val, 1));
                imageFile.Properties.Set(ExifTag.ResolutionUnit, 2);
            }
            ret |= data.IsMake;
            if (data.IsMake)
            {
                imageFile.Properties.Set(ExifTag.Make, data.Make, System.Text.Encoding.ASCII);
            }
            ret |= data.IsModel;
            if (data.IsModel)
            {
                imageFile.Properties.Set(ExifTag.Model, data.Model, System.Text.Encoding.ASCII);
            }
            ret |= data.IsCMT;
            if (data.IsCMT)
            {
                imageFile.Properties.Set(ExifTag.UserComment, data.CMT, System.Text.Encoding.ASCII);
            }
            if (ret) imageFile.Save(path);
            return true;
        }
        #endregion

        /// <summary>
        /// Any existing output is deleted once the source has been read, so the file at path is
        /// always newly written, even when it is the source itself.
        /// Formats other than BMP, GIF, TIFF and PNG go through the JPEG encoder with the quality
        /// setting.
        /// </summary>
        public void SaveImage(string dir, SettingData data)
        {
            var path = GetFilePath(dir);
            // The format comes from stgs, while size, crop and quality come from data; null
            // selects the JPEG encoder.
            var imageFormat = (stgs.Format == "BMP") ? ImageFormat.Bmp :
                              (stgs.Format == "GIF") ? ImageFormat.Gif :
                              (stgs.Format == "TIFF") ? ImageFormat.Tiff :
                              (stgs.Format == "PNG") ? ImageFormat.Png : null;
            // GetImage disposes its Image.FromFile handle before returning, which releases the
            // source so the delete below can succeed.
            using (var image = GetImage(data))
            {
                if (File.Exists(path))
                    File.Delete(path);
                if (imageFormat != null)
                {
                    image.Save(path, imageFormat);
                }
                else
                {
                    OpenCV.SaveImage(image, path, data.Quality);
                }
            }
        }

        #region Bitmapの生成
        /// <summary>
        /// Copies CropRect unscaled onto a data.Width by data.Height canvas, centred and shifted:
        /// width 1000, crop 800 and OffsetX 20 give x 120. When Fill is set, everything outside it
        /// is then painted with GetColor().
        /// </summary>
        public Bitmap GetImage(SettingData data)
        {
            using (var image = Image.FromFile(FilePath))
            {
                var bitmap = new Bitmap(data.Width, data.Height, PixelFormat.Format32bppArgb);
                var color = data.GetColor();
                var x = ((data.Width - CropRect.Width) / 2) + data.OffsetX;
                var y = ((data.Height - CropRect.Height) / 2) + data.OffsetY;
                var srcRect = CropRect;
                var dstRect = new Rectangle(x, y, srcRect.Width, srcRect.Height);
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.DrawImage(image, dstRect, srcRect, GraphicsUnit.Pixel);
                    if (data.Fill == Rectangle.Empty)
                        return bitmap;
                    FillRegion(g, data, color);
                    return bitmap;
                }
            }
        }

        /// <summary>
        /// Fill is the part kept, so only the area around it is painted.
        /// </summary>
        public void FillRegion(Graphics g, SettingData data, Color color)
        {
            using (var region = new Region(new Rectangle(0, 0, data.Width, data.Height)))
            {
                region.Exclude(data.Fill);
                using (var brush = new SolidBrush(color))
                {
                    g.FillRegion(brush, region);
                }
            }
        }
        #endregion

    }
}
