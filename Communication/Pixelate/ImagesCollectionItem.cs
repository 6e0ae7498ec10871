using System;
using System.Collections.Generic;
using System.Drawing;

namespace Communication.Pixelate
{
    /// <summary>
    /// One image converted for the device. The binary is a 4-byte head (the ColorDepth, LaserOn as
    /// 0 or 1, the column count as 16 bits low byte first), then the columns left to right. Each
    /// column runs top to bottom as a bit stream, most significant bit first, padded to a whole
    /// byte: per LED R, G and B at 4 (Bit12), 8 (Bit24) or 12 (Bit36) bits, the top bits of
    /// ColorProfile3528's 12-bit value after Brightness; BW is one bit per LED, on from half
    /// brightness. A null path is a blank: one dark column.
    /// </summary>
    public class ImagesCollectionItem
    {
        public enum ColorComponent
        {
            R,
            G,
            B
        }

        private const int HeadLength = 4;
        private static readonly ColorProfile _profile = new ColorProfile3528();
        private readonly byte _targetHeight;
        private readonly ColorDepth _depth;

        public ImagesCollectionItem(string path, byte targetHeight, ColorDepth depth)
        {
            Path = path;
            _targetHeight = targetHeight;
            _depth = depth;
            Brightness = 100;
        }

        public string Key
        {
            get { return Path; }
        }

        public string Path { get; private set; }

        /// <summary>
        /// Set by ImagesCollection.SetBlockAddress.
        /// </summary>
        public uint StartAddress { get; set; }

        /// <summary>
        /// The size at the height given to the constructor.
        /// </summary>
        public uint BinaryLength
        {
            get { return (uint)GetSize(_targetHeight); }
        }

        /// <summary>
        /// Percent; 100 leaves the image unchanged.
        /// </summary>
        public byte Brightness { get; set; }

        public bool LaserOn { get; set; }

        public int GetSize(byte targetHeight)
        {
            int width = 1;
            if (!string.IsNullOrEmpty(Path))
            {
                using (var image = Image.FromFile(Path))
                {
                    width = ScaledWidth(image, targetHeight);
                }
            }
            return HeadLength + width * ColumnLength(targetHeight);
        }

        public List<byte> GetBinary(byte targetHeight)
        {
            if (string.IsNullOrEmpty(Path))
            {
                var blank = Head(1);
                blank.AddRange(new byte[ColumnLength(targetHeight)]);
                return blank;
            }

            using (var image = Image.FromFile(Path))
            using (var bitmap = new Bitmap(image, ScaledWidth(image, targetHeight), targetHeight))
            {
                var bin = Head(bitmap.Width);
                for (int x = 0; x < bitmap.Width; x++)
                {
                    var column = new byte[ColumnLength(targetHeight)];
                    int position = 0;
                    for (int y = 0; y < targetHeight; y++)
                    {
                        var c = bitmap.GetPixel(x, y);
                        int r = Scale(c.R), g = Scale(c.G), b = Scale(c.B);
                        if (_depth == ColorDepth.BW)
                        {
                            WriteBits(column, ref position, r + g + b >= 384 ? 1 : 0, 1);
                            continue;
                        }
                        int bits = BitsPerChannel;
                        WriteBits(column, ref position, _profile.R[r] >> (12 - bits), bits);
                        WriteBits(column, ref position, _profile.G[g] >> (12 - bits), bits);
                        WriteBits(column, ref position, _profile.B[b] >> (12 - bits), bits);
                    }
                    bin.AddRange(column);
                }
                return bin;
            }
        }

        private int BitsPerChannel
        {
            get
            {
                switch (_depth)
                {
                    case ColorDepth.Bit12:
                        return 4;
                    case ColorDepth.Bit36:
                        return 12;
                    default:
                        return 8;
                }
            }
        }

        private int ColumnLength(byte targetHeight)
        {
            int bitsPerLed = _depth == ColorDepth.BW ? 1 : 3 * BitsPerChannel;
            return (targetHeight * bitsPerLed + 7) / 8;
        }

        private List<byte> Head(int width)
        {
            var head = new List<byte> { (byte)_depth, (byte)(LaserOn ? 1 : 0) };
            head.AddRange(BitConverter.GetBytes((ushort)width));
            return head;
        }

        private int Scale(byte level)
        {
            return Math.Min(255, level * Brightness / 100);
        }

        private static int ScaledWidth(Image image, byte targetHeight)
        {
            return Math.Max(1, (int)Math.Round((double)image.Width * targetHeight / image.Height));
        }

        private static void WriteBits(byte[] column, ref int position, int value, int count)
        {
            for (int i = count - 1; i >= 0; i--, position++)
            {
                if (((value >> i) & 1) != 0)
                {
                    column[position / 8] |= (byte)(0x80 >> (position % 8));
                }
            }
        }
    }
}
