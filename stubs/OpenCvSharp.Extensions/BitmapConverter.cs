// Stand-in for the OpenCvSharp4.Extensions package, which no registry here serves.
// It holds only the member that TempMatchApp calls: Bitmap.ToMat().
using System.Drawing;
using System.Drawing.Imaging;

namespace OpenCvSharp.Extensions
{
    /// <summary>
    /// Bitmap から Mat への変換
    /// </summary>
    public static class BitmapConverter
    {
        /// <summary>
        /// Copies the bitmap's pixels into a new Mat: a 24bpp bitmap gives 3 channels (BGR), any
        /// other format 4 (BGRA), as a Mat read from such a file with ImreadModes.Unchanged does.
        /// The bitmap is locked while it is read, so one Bitmap can be converted from several
        /// threads at once.
        /// </summary>
        public static Mat ToMat(this Bitmap src)
        {
            lock (src)
            {
                var is24 = src.PixelFormat == PixelFormat.Format24bppRgb;
                var format = is24 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb;
                var type = is24 ? MatType.CV_8UC3 : MatType.CV_8UC4;
                var data = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.ReadOnly, format);
                try
                {
                    using (var view = Mat.FromPixelData(src.Height, src.Width, type, data.Scan0, data.Stride))
                    {
                        return view.Clone();
                    }
                }
                finally
                {
                    src.UnlockBits(data);
                }
            }
        }
    }
}
