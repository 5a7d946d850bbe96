// Stand-in for the ExifLibNet package (namespace ExifLibrary), which no registry here serves.
// It holds only what ItemData.WriteExif calls, and does the work for JPEG files: Save writes an
// APP1 Exif segment (IFD0 with Make, Model and the resolution, an Exif IFD with UserComment) in
// place of any Exif segment the file had, leaving the image data untouched.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ExifLibrary
{
    /// <summary>
    /// The tags that can be set, numbered as in the Exif standard.
    /// </summary>
    public enum ExifTag
    {
        Make = 0x010F,
        Model = 0x0110,
        XResolution = 0x011A,
        YResolution = 0x011B,
        ResolutionUnit = 0x0128,
        UserComment = 0x9286,
    }

    /// <summary>
    /// One tag with its TIFF field type, count and little-endian value bytes.
    /// </summary>
    public class ExifProperty
    {
        public ExifTag Tag { get; }
        internal ushort Type { get; }
        internal uint Count { get; }
        internal byte[] Value { get; }

        internal ExifProperty(ExifTag tag, ushort type, uint count, byte[] value)
        {
            Tag = tag;
            Type = type;
            Count = count;
            Value = value;
        }
    }

    /// <summary>
    /// An unsigned rational (TIFF type 5).
    /// </summary>
    public class ExifURational : ExifProperty
    {
        public ExifURational(ExifTag tag, uint numerator, uint denominator)
            : base(tag, 5, 1, BitConverter.GetBytes(numerator).Concat(BitConverter.GetBytes(denominator)).ToArray())
        {
        }
    }

    /// <summary>
    /// The tags to write; setting a tag again replaces it.
    /// </summary>
    public class ExifPropertyCollection
    {
        internal SortedDictionary<ExifTag, ExifProperty> Items = new SortedDictionary<ExifTag, ExifProperty>();

        public void Set(ExifProperty property)
        {
            Items[property.Tag] = property;
        }

        /// <summary>
        /// A SHORT (TIFF type 3) value.
        /// </summary>
        public void Set(ExifTag tag, int value)
        {
            Set(new ExifProperty(tag, 3, 1, BitConverter.GetBytes((ushort)value)));
        }

        /// <summary>
        /// UserComment is written as UNDEFINED with its 8-byte character code; any other tag as
        /// NUL-terminated ASCII.
        /// </summary>
        public void Set(ExifTag tag, string value, Encoding encoding)
        {
            if (tag == ExifTag.UserComment)
            {
                var code = encoding is ASCIIEncoding ? "ASCII\0\0\0" : "UNICODE\0";
                var bytes = Encoding.ASCII.GetBytes(code).Concat(encoding.GetBytes(value)).ToArray();
                Set(new ExifProperty(tag, 7, (uint)bytes.Length, bytes));
            }
            else
            {
                var bytes = Encoding.ASCII.GetBytes(value + "\0");
                Set(new ExifProperty(tag, 2, (uint)bytes.Length, bytes));
            }
        }
    }

    /// <summary>
    /// A JPEG file whose Exif tags are rewritten.
    /// </summary>
    public class ImageFile
    {
        const ExifTag ExifIfdPointer = (ExifTag)0x8769;
        static readonly byte[] ExifHeader = Encoding.ASCII.GetBytes("Exif\0\0");

        private byte[] jpeg;

        public ExifPropertyCollection Properties { get; } = new ExifPropertyCollection();

        /// <summary>
        /// Reads the file; anything but a JPEG is refused.
        /// </summary>
        public static ImageFile FromFile(string path)
        {
            var bytes = File.ReadAllBytes(path);
            if (bytes.Length < 4 || bytes[0] != 0xFF || bytes[1] != 0xD8)
            {
                throw new NotSupportedException($"Not a JPEG file: {path}");
            }
            return new ImageFile() { jpeg = bytes };
        }

        /// <summary>
        /// Writes SOI, the new Exif segment, then every segment of the file but its old Exif one.
        /// </summary>
        public void Save(string path)
        {
            using (var ms = new MemoryStream())
            {
                ms.Write(jpeg, 0, 2);
                var tiff = GetTiff();
                var length = 2 + ExifHeader.Length + tiff.Length;
                ms.Write(new byte[] { 0xFF, 0xE1, (byte)(length >> 8), (byte)length }, 0, 4);
                ms.Write(ExifHeader, 0, ExifHeader.Length);
                ms.Write(tiff, 0, tiff.Length);
                int i = 2;
                // Segments before the scan carry their length; from the scan on, all is copied.
                while (i + 4 <= jpeg.Length && jpeg[i] == 0xFF && jpeg[i + 1] != 0xDA)
                {
                    var size = 2 + ((jpeg[i + 2] << 8) | jpeg[i + 3]);
                    var isExif = jpeg[i + 1] == 0xE1 && i + 4 + ExifHeader.Length <= jpeg.Length
                        && jpeg.Skip(i + 4).Take(ExifHeader.Length).SequenceEqual(ExifHeader);
                    if (!isExif)
                    {
                        ms.Write(jpeg, i, Math.Min(size, jpeg.Length - i));
                    }
                    i += size;
                }
                if (i < jpeg.Length)
                {
                    ms.Write(jpeg, i, jpeg.Length - i);
                }
                File.WriteAllBytes(path, ms.ToArray());
            }
        }

        /// <summary>
        /// A little-endian TIFF block: IFD0 at offset 8, then the Exif IFD when UserComment is set.
        /// </summary>
        private byte[] GetTiff()
        {
            var ifd0 = Properties.Items.Values.Where(x => x.Tag != ExifTag.UserComment).ToList();
            var exif = Properties.Items.Values.Where(x => x.Tag == ExifTag.UserComment).ToList();
            if (exif.Count > 0)
            {
                var offset = 8 + GetIfd(ifd0, 0).Length + 12;
                ifd0.Add(new ExifProperty(ExifIfdPointer, 4, 1, BitConverter.GetBytes((uint)offset)));
            }
            var head = new byte[] { 0x49, 0x49, 0x2A, 0x00, 0x08, 0x00, 0x00, 0x00 };
            var first = GetIfd(ifd0, 8);
            var second = exif.Count > 0 ? GetIfd(exif, 8 + first.Length) : new byte[0];
            return head.Concat(first).Concat(second).ToArray();
        }

        /// <summary>
        /// One IFD starting at offset start: the count, 12-byte entries in tag order, a zero link
        /// to the next IFD, then the values longer than 4 bytes, each at an even offset.
        /// </summary>
        private static byte[] GetIfd(List<ExifProperty> list, int start)
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            using (var data = new MemoryStream())
            {
                var dataStart = start + 6 + 12 * list.Count;
                bw.Write((ushort)list.Count);
                foreach (var p in list.OrderBy(x => (int)x.Tag))
                {
                    bw.Write((ushort)p.Tag);
                    bw.Write(p.Type);
                    bw.Write(p.Count);
                    if (p.Value.Length <= 4)
                    {
                        bw.Write(p.Value);
                        bw.Write(new byte[4 - p.Value.Length]);
                    }
                    else
                    {
                        bw.Write((uint)(dataStart + data.Length));
                        data.Write(p.Value, 0, p.Value.Length);
                        if (data.Length % 2 == 1)
                        {
                            data.WriteByte(0);
                        }
                    }
                }
                bw.Write(0u);
                bw.Write(data.ToArray());
                bw.Flush();
                return ms.ToArray();
            }
        }
    }
}
