/*
 * Holds one image file's path and the facts read about it (byte size, dates, pixel dimensions,
 * resolution, last error), plus static helpers to load, scale and dispose System.Drawing images.
 * Load starts LoadInfo and LoadImage as two parallel tasks and keeps their combined task in
 * LoadTask. Each of those tasks fills its own fields, sets Error on failure and then calls the
 * optional update callback. The file-loading helpers copy the whole file into memory first, so the
 * returned image does not hold the file open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace Utilities
{
    /// <summary>
    /// 画像データクラス
    /// </summary>
    public class ImageData
    {
        /// <summary>
        /// 更新関数
        /// </summary>
        /// <param name="data"></param>
        public delegate void UpdateData(ImageData data);

        /// <summary>
        /// ファイル情報タスク
        /// </summary>
        public Task LoadTask;

        /// <summary>
        /// ファイル情報
        /// </summary>
        public FileInfo Info;

        /// <summary>
        /// ファイル名
        /// </summary>
        public string FilePath { get; set; } = string.Empty;


        /// <summary>
        /// ディレクトリ名
        /// </summary>
        public string FileDir
        {
            get
            {
                // Both derived names are recomputed from FilePath on every read, so they follow
                // any change to it.
                return Path.GetDirectoryName(FilePath);
            }
        }

        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName
        {
            get
            {
                return Path.GetFileName(FilePath);
            }
        }

        /// <summary>
        /// 作成日時
        /// </summary>
        public DateTime Creation { get; set; } = DateTime.MinValue;

        /// <summary>
        /// 更新日時
        /// </summary>
        public DateTime LastWrite { get; set; } = DateTime.MinValue;

        /// <summary>
        /// 幅
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 高さ
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// サイズ
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// ファイルサイズ
        /// </summary>
        public string FileSize
        {
            get
            {
                // 文字列化
                return GetSizeText();
            }
        }

        /// <summary>
        /// 水平方向解像度
        /// </summary>
        public float DpiX { get; set; }

        /// <summary>
        /// 垂直方向解像度
        /// </summary>
        public float DpiY { get; set; }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string Error { get; set; } = string.Empty;

        /// <summary>
        /// ファイルから画像取得
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Task<Image> FromFileAsync(string path)
        {
            // Runs the synchronous FromFile on a pool thread; any exception, such as a missing
            // file, ends in a null result rather than a faulted task.
            return Task.Run(() =>
            {
                try
                {
                    return FromFile(path);
                }
                catch
                {
                    return null; // 失敗時は null を返す
                }
            });
        }

        /// <summary>
        /// Unlike FromFileAsync and GetImage, this lets file-open and decode exceptions reach the
        /// caller.
        /// </summary>
        public static Image FromFile(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // GDI+ may need the source stream for the whole life of the image, so the image
                // reads from a copy in memory that stays open with it.
                var ms = new MemoryStream();
                fs.CopyTo(ms);
                // Rewinds the copy, because CopyTo leaves it at the end and FromStream reads from
                // the current position.
                ms.Position = 0;
                return Image.FromStream(ms);
            }
        }

        /// <summary>
        /// スケールした画像を取得します。
        /// </summary>
        /// <param name="img">元の画像</param>
        /// <param name="size">スケール基準のサイズ</param>
        /// <returns></returns>
        public static Image GetScaleImage(Image img, Size size, float rate = 1.5f)
        {
            // The smaller ratio fits both sides and keeps the aspect ratio: a 4000×3000 image in
            // 800×600 gives 0.2 on each axis.
            float scaleX = (float)size.Width / img.Width;
            float scaleY = (float)size.Height / img.Height;
            float scale = Math.Min(scaleX, scaleY);

            // An image that already fits comes back as the same instance, not a copy, so disposing
            // the result also disposes the input.
            if (scale >= 1)
            {
                return img;
            }

            // The rate enlarges the fitted size: 0.2 × 1.5 gives 0.3, turning 4000×3000 into
            // 1200×900, while a fitted 0.9 would become 1.35, larger than the original.
            scale *= rate;

            return GetScaleImage(img, scale);
        }

        /// <summary>
        /// スケールした画像を取得します。
        /// </summary>
        /// <param name="img">元の画像</param>
        /// <param name="scale">スケール</param>
        /// <returns></returns>
        public static Image GetScaleImage(Image img, float scale)
        {
            // Casting truncates toward zero, so a width of 333 at scale 0.3 gives 99 pixels.
            int w = (int)(img.Width * scale);
            int h = (int)(img.Height * scale);

            // 出力ビットマップ
            var bmp = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // 元画像の切り出し座標
                Rectangle src = new Rectangle(0, 0, img.Width, img.Height);
                // 出力先の座標
                Rectangle dest = new Rectangle(0, 0, w, h);

                // 背景を透明で塗る
                g.Clear(Color.Transparent);

                // 描画実行
                g.DrawImage(img, dest, src, GraphicsUnit.Pixel);

                // Only the Graphics is disposed here; the caller owns the returned bitmap.
                return bmp;
            }
        }

        /// <summary>
        /// 画像のディスポーズ実行
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public static Image DisposeImage(Image img)
        {
            // Always returns null, so a caller can write field = DisposeImage(field) to dispose
            // and clear its reference in one step; a null input is just passed through.
            if (img == null)
            {
                return null;
            }

            img.Dispose();
            img = null;

            return null;
        }

        /// <summary>
        /// ファイルから画像を非同期で取得
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static async Task<Image> _FromFileAsync(string path)
        {
            using (var fs = new FileStream(path,
                FileMode.Open,
                FileAccess.Read))
            {
                // 非同期でメモリに読み込む
                var ms = new MemoryStream();
                // Only the file read is awaited; decoding runs in the continuation after it.
                await fs.CopyToAsync(ms);
                ms.Position = 0;

                // The MemoryStream is left open, because the image may read it again for as
                // long as it lives.
                return Image.FromStream(ms);
            }
        }

        /// <summary>
        /// 画像を取得
        /// </summary>
        /// <returns></returns>
        public Image GetImage()
        {
            try
            {
                // Errors are caught and stored in Error, so the caller only sees null.
                return FromFile(FilePath);
            }
            catch (Exception e)
            {
                Error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// サイズをテキストに変換する
        /// </summary>
        /// <returns></returns>
        public string GetSizeText()
        {
            // Each pass divides by 1024 while the value is at least 2048 (0x800): 3000 becomes
            // 2.93 KB, while 1500 stays 1,500.00 Bytes.
            var Units = "Bytes,KB,MB,GB,TB,PB,EB,ZB,YB".Split(',');
            string unit = "Byte";
            double size = Size;
            for (int i = 0; i < Units.Length; i++)
            {
                // For zero the unit is never replaced, giving "0.00 Byte".
                if (size > 0)
                {
                    unit = Units[i];
                }
                if (size < 0x800)
                {
                    break;
                }
                size /= 1024;
            }
            return string.Format("{0:#,##0.00} {1}", size, unit);
        }

        /// <summary>
        /// ファイル情報の非同期取得
        /// </summary>
        public Task Load(UpdateData update = null)
        {
            var tasks = new System.Collections.Generic.List<Task>();

            // Both tasks run at once on pool threads and both write Error, so if both fail the
            // message left is whichever was written last; update is called once by each task, from
            // a pool thread.
            tasks.Add(Task.Run(() => LoadInfo(update)));
            tasks.Add(Task.Run(() => LoadImage(update)));

            // The combined task completes when both have finished, and it does not fault, since
            // each method catches its own exceptions.
            return LoadTask = Task.WhenAll(tasks);
        }

        /// <summary>
        /// ファイル情報の非同期取得
        /// </summary>
        public bool LoadInfo(UpdateData update)
        {
            try
            {
                // FileInfo does not touch the file yet; for a missing file, reading Length throws
                // FileNotFoundException, which lands in the catch.
                Info = new FileInfo(FilePath);

                Size = Info.Length;
                Creation = Info.CreationTime;
                LastWrite = Info.LastWriteTime;

                return true;
            }
            catch (Exception e)
            {
                Error = e.Message;
                return false;
            }
            finally
            {
                // The callback runs whether loading succeeded or failed, after the fields or Error
                // have been set.
                if (update != null)
                {
                    update.Invoke(this);
                }
            }
        }

        /// <summary>
        /// 画像情報の非同期取得
        /// </summary>
        public bool LoadImage(UpdateData update)
        {
            try
            {
                // This is System.Drawing's Image.FromFile, not the class's own FromFile; the image
                // is disposed as soon as its size and resolution are copied, which releases the
                // file.
                using (var img = Image.FromFile(FilePath))
                {
                    Width = img.Width;
                    Height = img.Height;

                    DpiX = img.HorizontalResolution;
                    DpiY = img.VerticalResolution;
                }

                return true;
            }
            catch (Exception e)
            {
                Error = e.Message;
                return false;
            }
            finally
            {
                if (update != null)
                {
                    update.Invoke(this);
                }
            }
        }
    }
}
