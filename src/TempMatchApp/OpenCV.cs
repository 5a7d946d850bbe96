/*
 * Runs OpenCV template matching and copies or saves images through GDI+. The matching overloads
 * turn Bitmaps into three-channel Mats, or read files as colour Mats, so the image and the
 * template share one type. They then pass both to the Mat overload, which scores every position
 * and reports the best one if it reaches the threshold. The remaining methods crop or scale a
 * picture into a new Bitmap, or save one as JPEG with a chosen quality.
 */
using System.Drawing;
using System.Drawing.Imaging;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.IO;
using static TempMatchApp.SettingData;


namespace TempMatchApp
{
    /// <summary>
    /// Opencvを使用した解析
    /// </summary>
    public class OpenCV
    {
        #region マット同時の比較
        /// <summary>
        /// テンプレートマッチング
        /// </summary>
        /// <param name="target_image">相手の画像</param>
        /// <param name="rect_image">自分の画像</param>
        /// <param name="threshold">0.～1.の一致率</param>
        /// <param name="res_rectangle">合致した部分の矩形</param>
        /// <returns></returns>
        public static bool CvTemplateMatching(Mat target_image, Mat rect_image, double threshold, out Rectangle res_rectangle)
        {
            // Set first so the out value is defined on failure; a miss reports an empty rectangle.
            res_rectangle = new Rectangle();
            using (Mat res = new Mat())
            {
                // CCoeffNormed gives one score per position, from −1 to 1 with higher meaning
                // closer. The template must fit inside the image.
                Cv2.MatchTemplate(target_image, rect_image, res, TemplateMatchModes.CCoeffNormed, null); //スコアを求める
                OpenCvSharp.Point resultMinPoint;                                                           //スコアが最小値のx,y位置を格納する変数
                OpenCvSharp.Point resultMaxPoint;                                                           //スコアが最大値のx,y位置を格納する変数
                double resultMinScore;                                                                      //res変数から得た最小スコアを格納する変数
                double resultMaxScore;                                                                      //res変数から得た最大スコアを格納する変数
                // For this mode the maximum is the best hit; the minimum values are not used.
                Cv2.MinMaxLoc(res, out resultMinScore, out resultMaxScore, out resultMinPoint, out resultMaxPoint);     //res変数から最小スコア、最大スコア、それぞれのx,y位置を取得
                //一定以上の一致率の場合、最大スコアの部分の矩形情報を返す
                if (resultMaxScore >= threshold)
                {
                    // maxLoc is the top-left of the best window, and the rectangle takes the
                    // template's size. With threshold 0.8, a best score of 0.75 returns false.
                    res_rectangle.X = resultMaxPoint.X;
                    res_rectangle.Y = resultMaxPoint.Y;
                    res_rectangle.Width = rect_image.Width;
                    res_rectangle.Height = rect_image.Height;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// テンプレートマッチング
        /// </summary>
        /// <param name="target_image">相手の画像</param>
        /// <param name="rect_image">自分の画像</param>
        /// <param name="threshold">0.～1.の一致率</param>
        /// <param name="res_rectangle">合致した部分の矩形</param>
        /// <returns></returns>
        public static bool CvTemplateMatching(Bitmap target_image, Bitmap rect_image, double threshold, out Rectangle res_rectangle)
        {
            // Both temporary Mats are disposed once the Mat overload returns.
            using (Mat target_image_mat = ToBgrMat(target_image))   //相手の画像
            using (Mat rect_image_mat = ToBgrMat(rect_image))       //自分の画像
                return CvTemplateMatching(target_image_mat, rect_image_mat, threshold, out res_rectangle);
        }

        /// <summary>
        /// テンプレートマッチング
        /// </summary>
        /// <param name="target_image_file">相手の画像</param>
        /// <param name="rect_image">自分の画像</param>
        /// <param name="threshold">0.～1.の一致率</param>
        /// <param name="res_rectangle">合致した部分の矩形</param>
        /// <returns></returns>
        public static bool CvTemplateMatching(String target_image_file, Bitmap rect_image, double threshold, out Rectangle res_rectangle)
        {
            // MatchTemplate needs the image and template to have the same type, so both sources
            // decode alike: Color reads any file as three 8-bit channels (BGR), as ToBgrMat gives.
            using (Mat target_image_mat = new Mat(target_image_file, ImreadModes.Color))          //相手の画像        
            using (Mat rect_image_mat = ToBgrMat(rect_image))                                   //自分の画像
                return CvTemplateMatching(target_image_mat, rect_image_mat, threshold, out res_rectangle);
        }

        /// <summary>
        /// テンプレートマッチング
        /// </summary>
        /// <param name="target_image">相手の画像</param>
        /// <param name="rect_image_file">自分の画像</param>
        /// <param name="threshold">0.～1.の一致率</param>
        /// <param name="res_rectangle">合致した部分の矩形</param>
        /// <returns></returns>
        public static bool CvTemplateMatching(Bitmap target_image, String rect_image_file, double threshold, out Rectangle res_rectangle)
        {
            // Only the template path is read from disk here, as three-channel BGR.
            using (Mat target_image_mat = ToBgrMat(target_image))                           //相手の画像        
            using (Mat rect_image_mat = new Mat(rect_image_file, ImreadModes.Color))        //自分の画像
                return CvTemplateMatching(target_image_mat, rect_image_mat, threshold, out res_rectangle);
        }

        /// <summary>
        /// テンプレートマッチング
        /// </summary>
        /// <param name="target_image_file">相手の画像</param>
        /// <param name="rect_image_file">自分の画像</param>
        /// <param name="threshold">0.～1.の一致率</param>
        /// <param name="res_rectangle">合致した部分の矩形</param>
        /// <returns></returns>
        public static bool CvTemplateMatching(String target_image_file, String rect_image_file, double threshold, out Rectangle res_rectangle)
        {
            using (Mat target_image_mat = new Mat(target_image_file, ImreadModes.Color))
            using (Mat rect_image_mat = new Mat(rect_image_file, ImreadModes.Color))
                return CvTemplateMatching(target_image_mat, rect_image_mat, threshold, out res_rectangle);
        }



        /// <summary>
        /// Bitmap を 3 チャンネル (BGR) の Mat に変換する。32bpp の Bitmap はアルファを落とす。
        /// </summary>
        private static Mat ToBgrMat(Bitmap bmp)
        {
            // Disposing mat at the end of the using needs the returned Mat to be separate:
            // CvtColor makes a new one, and Clone copies three-channel input.
            using (Mat mat = bmp.ToMat())
                return mat.Channels() == 4 ? mat.CvtColor(ColorConversionCodes.BGRA2BGR) : mat.Clone();
        }

        /// <summary>
        /// 指定した場所を表示する
        /// </summary>
        public static Bitmap GetRoiBmp(String target_image_file, Rectangle rect)
        {
            // The file is released after copying, so it is not left locked.
            using (Image img = Image.FromFile(target_image_file))
                return GetRoiBmp(img, rect);
        }

        /// <summary>
        /// 指定した場所を表示する
        /// </summary>
        public static Bitmap GetRoiBmp(Image img, Rectangle rect)
        {
            // Copies rect unscaled into a new 24bpp Bitmap: rect (10, 20, 100, 50) gives a 100×50
            // image whose pixel (0, 0) is source pixel (10, 20). The caller disposes the result.
            var bmp = new Bitmap(rect.Width, rect.Height, PixelFormat.Format24bppRgb);
            // Bitmapオブジェクトから描画先を作成。
            using (Graphics g = Graphics.FromImage(bmp))
            {
                var dstRect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                var srcRect = rect;
                // DrawImageを使い指定した範囲を描画。
                g.DrawImage(img, dstRect, srcRect, GraphicsUnit.Pixel);
                return bmp;
            }
        }
        #endregion

        #region Bitmap同士の比較
        //指定倍率に拡大縮小した画像を取得
        static public Image GetScaleImg(Image img, float scale = 1.0f)
        {
            // Sizes are truncated: scale 0.5 on a 1001-pixel width gives 500. DrawImage stretches
            // the source into that size.
            var w = (int)(img.Width * scale);
            var h = (int)(img.Height * scale);
            var bmp = new Bitmap(w, h, PixelFormat.Format32bppRgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                var dstRect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                var srcRect = new Rectangle(0, 0, img.Width, img.Height);
                g.DrawImage(img, dstRect, srcRect, GraphicsUnit.Pixel);
                return bmp;
            }
        }

        static public void SaveImage(Bitmap bmp, string fileName,int quality)
        {
            // 名前を付けて保存
            EncoderParameters ep = new EncoderParameters(1);
            // Quality is the JPEG encoder's 0–100 setting.
            EncoderParameter eps = new EncoderParameter(Encoder.Quality, quality);
            ep.Param[0] = eps;
            ImageCodecInfo ici = GetEncoderInfo("image/jpeg");
            // Takes the first pattern the JPEG codec lists, so the output always gets that
            // extension: "out/a.png" becomes "out/a.jpg".
            string ext = ici.FilenameExtension.Split(';')[0];    //"*.jpg;*.jpeg;*.jpe;*.jfif"
            ext = Path.GetExtension(ext).ToLower();     //".jpg"
            var outFileName = Path.ChangeExtension(fileName, ext);
            bmp.Save(outFileName,ici, ep);
            // Disposes the Bitmap it was given, so the caller must not use it afterwards.
            bmp.Dispose();
            ep.Dispose();
        }

        //「mimeType」で指定されたMIMEタイプの画像コーデック情報をエンコーダ配列から探して返す
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            //GDI+ に組み込まれたイメージ エンコーダに関する情報を取得
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo encoder in encoders)
            {
                if (encoder.MimeType == mimeType)
                {
                    return encoder;
                }
            }
            return null;
        }

        //「f」で指定された形式の画像コーデック情報をエンコーダ配列から探して返す
        private static ImageCodecInfo GetEncoderInfo(ImageFormat f)
        {
            //GDI+ に組み込まれたイメージ エンコーダに関する情報を取得
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo encoder in encoders)
            {
                // Matches on the format GUID rather than the MIME type.
                if (encoder.FormatID == f.Guid)
                {
                    return encoder;
                }
            }
            // Null when no installed encoder handles the format.
            return null;
        }
        #endregion
    }
}
