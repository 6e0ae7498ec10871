using System;
using System.Collections.Generic;

namespace Communication.Pixelate
{
    /// <summary>
    /// A project as the device plays it: a header, then the images of the collection. The header is
    /// the line count (1 byte), then per line its image count (2 bytes) and per image its start
    /// address in the binary (4 bytes), stretching (2), duration in tenths of a second (2) and
    /// brightness (1); multi-byte fields are low byte first.
    /// </summary>
    public class PixelProjectFile
    {
        private const int ImageEntryLength = 9;

        public PixelProjectFile()
        {
            TimeLines = new List<PixelTimelineFile>();
        }

        public List<PixelTimelineFile> TimeLines { get; private set; }

        public int GetBinarySize(ImagesCollection collection, byte height)
        {
            return GetHeaderLength() + collection.GetSize(height);
        }

        /// <summary>
        /// Sets the collection's addresses to follow the header, so they are offsets into the result.
        /// </summary>
        public List<byte> GetBinary(ImagesCollection collection, byte height)
        {
            collection.SetBlockAddress((uint)GetHeaderLength());

            var bin = new List<byte> { (byte)TimeLines.Count };
            foreach (var line in TimeLines)
            {
                bin.AddRange(BitConverter.GetBytes((ushort)line.Images.Count));
                foreach (var image in line.Images)
                {
                    bin.AddRange(BitConverter.GetBytes(collection.GetItem(image.Path).StartAddress));
                    bin.AddRange(BitConverter.GetBytes(image.Stretching));
                    bin.AddRange(BitConverter.GetBytes(image.Duration));
                    bin.Add(image.Brightness);
                }
            }
            bin.AddRange(collection.GetBinary(height));
            return bin;
        }

        private int GetHeaderLength()
        {
            int length = 1;
            foreach (var line in TimeLines)
            {
                length += 2 + line.Images.Count * ImageEntryLength;
            }
            return length;
        }
    }
}
