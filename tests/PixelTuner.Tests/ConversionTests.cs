/*
 * Checks how project timelines, image descriptors and single images become a byte layout, by
 * writing small PNGs to disk and reading values back out of the result. Each test instance gets
 * its own temporary folder, which the constructor creates and Dispose deletes with its contents.
 * MakeImage writes images with solid-colour rows into that folder. The project tests pair each
 * PixelImageFile with an ImagesCollectionItem in the same order, pass the collection to GetBinary
 * and read the four-byte image addresses with AddressAt. The remaining tests check per-image
 * lengths, brightness scaling, one-bit packing and the stream reading helper.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Common.Collections;
using Communication.Pixelate;
using Xunit;

namespace PixelTuner.Tests
{
    public class ConversionTests : IDisposable
    {
        /// <summary>
        /// A unique name per instance keeps tests from sharing files, and xUnit builds a new
        /// instance for each test, so every test starts with an empty folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "conversiontests-" + Guid.NewGuid().ToString("n"));

        public ConversionTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // A recursive delete removes the PNGs that MakeImage wrote along with the folder
            // itself.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Saves a PNG whose rows have the given colors and returns its lower-cased path.
        /// </summary>
        private string MakeImage(string name, int width, params Color[] rows)
        {
            // The same lower-cased string is later given to both PixelImageFile and
            // ImagesCollectionItem, so both sides carry an identical path.
            var path = Path.Combine(_folder, name + ".png").ToLower();
            // The image height equals the number of row colours, and each row is one flat colour
            // across the full width.
            using (var bitmap = new Bitmap(width, rows.Length))
            {
                for (int y = 0; y < rows.Length; y++)
                    for (int x = 0; x < width; x++)
                        bitmap.SetPixel(x, y, rows[y]);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        private static Color[] Rows(int count, Color color)
        {
            // Gives count identical rows, so MakeImage produces a single-colour image count pixels
            // high.
            return Enumerable.Repeat(color, count).ToArray();
        }

        private static uint AddressAt(List<byte> bin, int offset)
        {
            // Reads the four bytes starting at offset as an unsigned value in BitConverter's byte
            // order; ToArray copies the whole list on every call.
            return BitConverter.ToUInt32(bin.ToArray(), offset);
        }

        [Fact]
        public void ProjectKeepsOneDescriptorPerPathAndAddressesPointIntoTheImageBlock()
        {
            var a = MakeImage("a", 2, Rows(4, Color.Red));
            var b = MakeImage("b", 3, Rows(4, Color.Lime));
            var file = new PixelProjectFile();
            var descriptors = new List<ImagesCollectionItem>();
            // Two timelines, the first showing a then b and the second showing a again, so path a
            // occurs twice but its image must be stored only once.
            foreach (var line in new[] { new[] { a, b }, new[] { a } })
            {
                var timeline = new PixelTimelineFile();
                foreach (var path in line)
                {
                    timeline.Images.Add(new PixelImageFile(path, 1, 10));
                    // Descriptors are added in the same order as the timeline entries, giving a,
                    // b, a.
                    descriptors.Add(new ImagesCollectionItem(path, 4, ColorDepth.Bit24));
                }
                file.TimeLines.Add(timeline);
            }
            var collection = new ImagesCollection(descriptors);

            // The 4 matches the height given to every descriptor, and GetSize below is called with
            // the same value.
            var bin = file.GetBinary(collection, 4);

            // Header: 1 + (2 + 2 * 9) + (2 + 9) = 32 bytes; the entries' addresses sit at 3, 12 and 23.
            var sizeA = descriptors[0].GetSize(4);
            var sizeB = descriptors[1].GetSize(4);
            // The third entry reuses 32, the address of a's image, and b starts right after a's
            // bytes at 32 + sizeA.
            Assert.Equal(new uint[] { 32, (uint)(32 + sizeA), 32 }, new[] { AddressAt(bin, 3), AddressAt(bin, 12), AddressAt(bin, 23) });
            // The total counts a and b once each, so the second descriptor for a adds no bytes.
            Assert.Equal(32 + sizeA + sizeB, bin.Count);
            // GetBinarySize is handed a new collection built from the same descriptors and must
            // predict the same length.
            Assert.Equal(bin.Count, file.GetBinarySize(new ImagesCollection(descriptors), 4));
            // b's bytes form the last block of the binary.
            Assert.Equal(descriptors[1].GetBinary(4), bin.Skip(32 + sizeA));
        }

        [Fact]
        public void GapsBecomeOneSharedBlankWhenNotCollapsed()
        {
            var a = MakeImage("a", 2, Rows(4, Color.White));
            var file = new PixelProjectFile();
            var timeline = new PixelTimelineFile();
            var descriptors = new List<ImagesCollectionItem>();
            // Null paths are gaps in the timeline, and each still gets a descriptor so the two
            // lists stay aligned.
            foreach (var path in new[] { null, a, null })
            {
                timeline.Images.Add(new PixelImageFile(path, 1, 23));
                descriptors.Add(new ImagesCollectionItem(path, 4, ColorDepth.Bit24));
            }
            file.TimeLines.Add(timeline);

            var bin = file.GetBinary(new ImagesCollection(descriptors), 4);

            // Header: 1 + 2 + 3 * 9 = 30 bytes; the blank comes first in the image block.
            Assert.Equal(30u, AddressAt(bin, 3));
            // Both gaps point at offset 30, so they share one blank instead of getting one each.
            Assert.Equal(30u, AddressAt(bin, 21));
            Assert.Equal(new byte[] { (byte)ColorDepth.Bit24, 0, 1, 0 }.Concat(new byte[12]), bin.Skip(30).Take(16));
            // The 16-byte blank comes before a's image, which is why the total adds 16.
            Assert.Equal(30 + 16 + descriptors[1].GetSize(4), bin.Count);
        }

        /// <summary>
        /// At height 5 the per-column counts 8, 15, 23 and 1 equal 5 LEDs at 12, 24, 36 and 1 bits
        /// each, rounded up to whole bytes, after a 4-byte header.
        /// </summary>
        [Theory]
        [InlineData(ColorDepth.Bit12, 4 + 10 * 8)]
        [InlineData(ColorDepth.Bit24, 4 + 10 * 15)]
        [InlineData(ColorDepth.Bit36, 4 + 10 * 23)]
        [InlineData(ColorDepth.BW, 4 + 10 * 1)]
        public void EachDepthGivesItsOwnLengthAtTheScaledWidth(ColorDepth depth, int expected)
        {
            // 20 x 10 scaled to height 5 keeps its aspect: 10 columns of 5 LEDs.
            var item = new ImagesCollectionItem(MakeImage("wide", 20, Rows(10, Color.Blue)), 5, depth);

            // GetBinary, GetSize and BinaryLength must all report the same length.
            Assert.Equal(expected, item.GetBinary(5).Count);
            Assert.Equal(expected, item.GetSize(5));
            Assert.Equal((uint)expected, item.BinaryLength);
        }

        [Fact]
        public void BrightnessScalesTheLevelsBeforeTheProfile()
        {
            var bright = new ImagesCollectionItem(MakeImage("bright", 1, Color.FromArgb(200, 200, 200)), 1, ColorDepth.Bit24);
            var dim = new ImagesCollectionItem(MakeImage("dim", 1, Color.FromArgb(100, 100, 100)), 1, ColorDepth.Bit24);

            // Brightness 50 must bring the level 200 down to the dim image's 100, so both images
            // give identical bytes after the profile mapping.
            bright.Brightness = 50;

            Assert.Equal(dim.GetBinary(1), bright.GetBinary(1));
        }

        [Fact]
        public void BlackAndWhitePacksOneBitPerLedFromTheTop()
        {
            // Even rows are white and odd rows black, counted from the top.
            var rows = Enumerable.Range(0, 8).Select(y => y % 2 == 0 ? Color.White : Color.Black).ToArray();
            var item = new ImagesCollectionItem(MakeImage("stripes", 1, rows), 8, ColorDepth.BW) { LaserOn = true };

            // Eight LEDs fill one byte, and 0xAA is 10101010, so the top LED sits in the high bit
            // and white is 1.
            Assert.Equal(new byte[] { (byte)ColorDepth.BW, 1, 1, 0, 0xAA }, item.GetBinary(8));
        }

        [Fact]
        public void ReadFullyReadsPastItsBuffer()
        {
            // A varied pattern of 40000 bytes means a lost or repeated chunk would change the
            // compared array.
            var data = Enumerable.Range(0, 40000).Select(i => (byte)(i * 7)).ToArray();

            Assert.Equal(data, new MemoryStream(data).ReadFully());
        }
    }
}
