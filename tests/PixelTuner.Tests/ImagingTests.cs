/*
 * Checks the image helpers, the ImageProcessor adjustments and a few collection and enum helpers
 * on tiny bitmaps whose expected pixels can be worked out by hand. Gradient and Adjust build the
 * inputs; Adjust runs one processor call on a 1 × 1 image by calling SetImage, the adjustment and
 * GetImage in that order. The last tests cover three helpers. SafeObservable must route changes
 * through the SynchronizationContext that was current when it was created. DelegatedIList must
 * present stored items as another type, and EnumHelper.GetDescription is checked on two enums.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using Common.Collections;
using Common.Helpers;
using Common.Imaging;
using Communication.Service;
using Xunit;

namespace PixelTuner.Tests
{
    public class ImagingTests
    {
        /// <summary>
        /// A bitmap whose pixel (x, y) has red x * 10 and green y * 10.
        /// </summary>
        private static Bitmap Gradient(int width, int height)
        {
            // x × 10 and y × 10 must stay at or below 255, so width and height can be at most 26.
            var bitmap = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, Color.FromArgb(x * 10, y * 10, 0));
            return bitmap;
        }

        /// <summary>
        /// Runs one adjustment on a single pixel of the given colour and returns the result.
        /// </summary>
        private static Color Adjust(Color color, Action<ImageProcessor> adjust)
        {
            var bitmap = new Bitmap(1, 1);
            bitmap.SetPixel(0, 0, color);
            var processor = new ImageProcessor();
            processor.SetImage(bitmap);
            adjust(processor);
            return processor.GetImage().GetPixel(0, 0);
        }

        [Fact]
        public void CropImageCopiesTheAskedRectangle()
        {
            // Arguments 2, 3, 7, 8 give a 5 × 5 result starting at source (2, 3), so the right and
            // bottom bounds are exclusive; (4, 4) maps back to source (6, 7).
            var cropped = ImageHelper.CropImage(Gradient(10, 8), 2, 3, 7, 8);

            Assert.Equal(new Size(5, 5), cropped.Size);
            // Comparing ToArgb values checks only the colour, while Color equality also compares
            // names.
            Assert.Equal(Color.FromArgb(20, 30, 0).ToArgb(), cropped.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(60, 70, 0).ToArgb(), cropped.GetPixel(4, 4).ToArgb());
        }

        [Fact]
        public void ResizeImageGivesTheAskedSizeAndKeepsAFlatColour()
        {
            var source = new Bitmap(12, 6);
            using (var g = Graphics.FromImage(source)) g.Clear(Color.Red);

            var resized = ImageHelper.ResizeImage(source, 8, 4);

            Assert.Equal(new Size(8, 4), resized.Size);
            // A flat colour must survive interpolation, and the pixel checked lies in the middle,
            // away from the border.
            Assert.Equal(Color.Red.ToArgb(), resized.GetPixel(4, 2).ToArgb());
        }

        [Fact]
        public void PixelateFillsEachBlockWithItsMeanAndLeavesTheSourceAlone()
        {
            var source = Gradient(6, 4);

            // A block size of 4 on a 6-wide image leaves a 2-wide block at the right edge.
            var result = ImageHelper.Pixelate(source, 4);

            // Block 0..3 x 0..3 has mean red 15, green 15; the cut-off block 4..5 x 0..3 red 45.
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 6; x++)
                    Assert.Equal(x < 4 ? Color.FromArgb(15, 15, 0).ToArgb() : Color.FromArgb(45, 15, 0).ToArgb(), result.GetPixel(x, y).ToArgb());
            // Source pixel (1, 0) still has red 10, so Pixelate left its input unchanged.
            Assert.Equal(Color.FromArgb(10, 0, 0).ToArgb(), source.GetPixel(1, 0).ToArgb());
        }

        [Fact]
        public void BrightnessRaisesEveryChannelAndMidtonesOnlyKeepsBlackAndWhite()
        {
            // 50 is added to every channel (100 to 150, 10 to 60, 200 to 250); with a second
            // argument of 100, 0 and 255 stay where they are while 128 moves to 178.
            Assert.Equal(Color.FromArgb(150, 60, 250), Adjust(Color.FromArgb(100, 10, 200), p => p.ApplyBrightness(50)));
            Assert.Equal(Color.FromArgb(0, 178, 255), Adjust(Color.FromArgb(0, 128, 255), p => p.ApplyBrightness(50, 100)));
        }

        [Fact]
        public void ContrastMovesChannelsAwayFromMidGrey()
        {
            // Each channel's distance from 128 grows fourfold at contrast 100: 120 is 8 below and
            // becomes 96, 32 below, 136 becomes 160, and 128 stays.
            Assert.Equal(Color.FromArgb(96, 128, 160), Adjust(Color.FromArgb(120, 128, 136), p => p.ApplyContrast(100)));
        }

        [Fact]
        public void HsbCorrectionTurnsHueAndScalesSaturationAndValue()
        {
            // A hue turn of 120 degrees moves pure red to pure green.
            Assert.Equal(Color.FromArgb(0, 255, 0), Adjust(Color.FromArgb(255, 0, 0), p => p.ApplyHsbCorrection(120, 0, 0)));
            // Saturation −1 removes all colour and leaves grey at the brightest channel, 200, and
            // value −0.5 then halves that to 100.
            Assert.Equal(Color.FromArgb(100, 100, 100), Adjust(Color.FromArgb(200, 100, 100), p => p.ApplyHsbCorrection(0, -1, -0.5)));
        }

        [Fact]
        public void UnsharpRaisesTheContrastAtAnEdgeOnly()
        {
            var bitmap = new Bitmap(4, 3);
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 4; x++)
                    bitmap.SetPixel(x, y, x < 2 ? Color.FromArgb(100, 100, 100) : Color.FromArgb(200, 200, 200));
            var processor = new ImageProcessor();
            processor.SetImage(bitmap);

            processor.ApplyUnsharpGaussian(1);

            // Next to the edge the blur is 125 and 175, so the two sides move 25 apart each way.
            var image = processor.GetImage();
            // The outer columns keep 100 and 200, while the two columns at the edge move from 100
            // to 75 and from 200 to 225.
            Assert.Equal(new[] { 100, 75, 225, 200 }, new[] { 0, 1, 2, 3 }.Select(x => (int)image.GetPixel(x, 1).R));
            // The bitmap given to SetImage still reads 100 at (1, 1), so the sharpening did not
            // change it.
            Assert.Equal(100, bitmap.GetPixel(1, 1).R);
        }

        [Fact]
        public void InvertAndGreyscaleKeepAlpha()
        {
            // Alpha 128 is kept while each colour channel becomes 255 minus itself: 100 to 155, 10
            // to 245, 200 to 55.
            Assert.Equal(Color.FromArgb(128, 155, 245, 55), Adjust(Color.FromArgb(128, 100, 10, 200), p => p.ApplyInvert()));
            // Pure red greys to 76, which matches 255 × 0.299 rounded down, the usual luma weight
            // for red.
            Assert.Equal(Color.FromArgb(128, 76, 76, 76), Adjust(Color.FromArgb(128, 255, 0, 0), p => p.ApplyGreyscale()));
        }

        /// <summary>
        /// Counts Send calls and runs each callback at once on the calling thread, so the test can
        /// see which changes went through this context.
        /// </summary>
        private class CountingContext : SynchronizationContext
        {
            public int Sends;

            public override void Send(SendOrPostCallback d, object state)
            {
                Sends++;
                d(state);
            }
        }

        [Fact]
        public void SafeObservableChangesRunThroughTheCreatorsContext()
        {
            var previous = SynchronizationContext.Current;
            var context = new CountingContext();
            // The counting context is current only while the list is created, and restoring the
            // previous context before Add and Remove shows that the list keeps the context it
            // found at construction.
            SynchronizationContext.SetSynchronizationContext(context);
            var list = new SafeObservable<int>();
            SynchronizationContext.SetSynchronizationContext(previous);

            list.Add(1);
            list.Remove(1);

            // Add and Remove each make one Send.
            Assert.Equal(2, context.Sends);
            Assert.Empty(list);
        }

        /// <summary>
        /// Holds a name and converts to any other Named type by copying it.
        /// </summary>
        private class Named : IConvertible
        {
            public string Name;

            public object ToType(Type conversionType, IFormatProvider provider)
            {
                // Builds the requested type with its parameterless constructor and copies only
                // Name; the cast fails for any type that does not derive from Named.
                var converted = (Named)Activator.CreateInstance(conversionType);
                converted.Name = Name;
                return converted;
            }

            public TypeCode GetTypeCode() { return TypeCode.Object; }
            /// <summary>
            /// Only ToType, GetTypeCode and ToString return values here; the boolean, numeric, char
            /// and date conversions all throw InvalidCastException.
            /// </summary>
            public bool ToBoolean(IFormatProvider provider) { throw new InvalidCastException(); }
            public byte ToByte(IFormatProvider provider) { throw new InvalidCastException(); }
            public char ToChar(IFormatProvider provider) { throw new InvalidCastException(); }
            public DateTime ToDateTime(IFormatProvider provider) { throw new InvalidCastException(); }
            public decimal ToDecimal(IFormatProvider provider) { throw new InvalidCastException(); }
            public double ToDouble(IFormatProvider provider) { throw new InvalidCastException(); }
            public short ToInt16(IFormatProvider provider) { throw new InvalidCastException(); }
            public int ToInt32(IFormatProvider provider) { throw new InvalidCastException(); }
            public long ToInt64(IFormatProvider provider) { throw new InvalidCastException(); }
            public sbyte ToSByte(IFormatProvider provider) { throw new InvalidCastException(); }
            public float ToSingle(IFormatProvider provider) { throw new InvalidCastException(); }
            public string ToString(IFormatProvider provider) { return Name; }
            public ushort ToUInt16(IFormatProvider provider) { throw new InvalidCastException(); }
            public uint ToUInt32(IFormatProvider provider) { throw new InvalidCastException(); }
            public ulong ToUInt64(IFormatProvider provider) { throw new InvalidCastException(); }
        }

        /// <summary>
        /// Stored and Shown add nothing to Named, so converting between them only carries Name
        /// across.
        /// </summary>
        private class Stored : Named { }

        private class Shown : Named { }

        [Fact]
        public void DelegatedListEnumeratesItemsAsTheTargetType()
        {
            // The ArrayList holds Stored items, and the wrapper is typed to present them as Shown.
            var list = new DelegatedIList<Stored, Shown>(new System.Collections.ArrayList { new Stored { Name = "a" }, new Stored { Name = "b" } });

            // The names come out in order, so each item became a Shown without losing its Name.
            Assert.Equal(new[] { "a", "b" }, list.Cast<Shown>().Select(item => item.Name));
        }

        [Fact]
        public void EnumHelperReadsTheDescription()
        {
            // ConnectionStatus.Idle has a description text, and that text is returned as written.
            Assert.Equal("Dev_Props_State_Idle", EnumHelper.GetDescription(ConnectionStatus.Idle));
            // DayOfWeek.Tuesday has no description, so its member name comes back instead.
            Assert.Equal("Tuesday", EnumHelper.GetDescription(DayOfWeek.Tuesday));
        }
    }
}
