/*
 * Tests for the picture editor's ConfigurationItem and DrawControl and for the two text dialogs.
 * The dialog helpers are chained: NewTextDialog shows a dialog, Type sets its height and types
 * texts, and then Canvas captures the painted canvas or Place presses the place button and takes
 * TextImage. Canvas and Place both dispose the dialog. AssertSameImage then compares two results
 * pixel by pixel.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PixelTuner.Drawing;
using Xunit;

namespace PixelTuner.Tests
{
    /// <summary>
    /// The picture editor's model and control (WinForms: run under Xvfb).
    /// </summary>
    public class AppTests
    {
        /// <summary>
        /// Makes the protected OnMouseDown callable, so a test can press a button at a pixel
        /// without real mouse input.
        /// </summary>
        private class MouseDrawControl : DrawControl
        {
            public MouseDrawControl(ConfigurationItem configuration) : base(configuration) { }

            public void Press(MouseButtons button, int x, int y)
            {
                OnMouseDown(new MouseEventArgs(button, 1, x, y, 0));
            }
        }

        /// <summary>
        /// Colors are compared as ARGB integers because Color equality also compares names, so
        /// Color.White would not equal the same unnamed color read back by GetPixel.
        /// </summary>
        private static int Argb(Image image, int x, int y)
        {
            return ((Bitmap)image).GetPixel(x, y).ToArgb();
        }

        [Fact]
        public void ScaledImageRoundTrip()
        {
            var source = new Bitmap(3, 2);
            source.SetPixel(0, 0, Color.Red);
            source.SetPixel(2, 1, Color.Blue);
            // The expected pixels come from a copy, so they don't depend on the bitmap handed to
            // SetScaledImage.
            var expected = (Bitmap)source.Clone();
            var item = new ConfigurationItem(25, 84, 8);

            item.SetScaledImage(source, true);
            var scaled = item.GetScaledImage();

            // The 3 by 2 source sets the pattern length and line count, replacing the
            // constructor's 25 and 84.
            Assert.Equal(new[] { 3, 2 }, new[] { item.PatternLength, item.PatternLines });
            Assert.Equal(new Size(3, 2), scaled.Size);
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 2; y++)
                    Assert.Equal(expected.GetPixel(x, y).ToArgb(), Argb(scaled, x, y));
        }

        [Fact]
        public void ScaledImageTallerThanMaxLinesIsTrimmed()
        {
            var item = new ConfigurationItem();

            // The 5 rows beyond MaxPatternLines are cut from both the line count and the scaled
            // image.
            item.SetScaledImage(new Bitmap(2, ConfigurationItem.MaxPatternLines + 5), true);

            Assert.Equal(ConfigurationItem.MaxPatternLines, item.PatternLines);
            Assert.Equal(ConfigurationItem.MaxPatternLines, item.GetScaledImage().Height);
        }

        [Fact]
        public void ScaledImageDropsPartialCells()
        {
            var item = new ConfigurationItem(2, 3, 10);

            // Changing the point size from 10 to 8 must leave the grid at 3 points wide and 2
            // high.
            item.PointSize = 8;

            Assert.Equal(new Size(3, 2), item.GetScaledImage().Size);
        }

        [Fact]
        public void MousePaintsAndErasesPoints()
        {
            var item = new ConfigurationItem(10, 20, 8);
            var control = new MouseDrawControl(item);

            // With 8-pixel points, (26, 21) falls in point (3, 2) and (32, 16) in point (4, 2).
            // The right press at (39, 23) also lands in (4, 2) and erases it, so (3, 2) stays
            // white and (4, 2) ends black.
            control.Press(MouseButtons.Left, 3 * 8 + 2, 2 * 8 + 5);
            control.Press(MouseButtons.Left, 4 * 8, 2 * 8);
            control.Press(MouseButtons.Right, 4 * 8 + 7, 2 * 8 + 7);

            var scaled = item.GetScaledImage();
            Assert.Equal(Color.White.ToArgb(), Argb(scaled, 3, 2));
            Assert.Equal(Color.Black.ToArgb(), Argb(scaled, 4, 2));
        }

        [Fact]
        public void PatternLinesChangedOnlyForAnotherLineCount()
        {
            var control = new DrawControl(new ConfigurationItem(10, 20, 8));
            int raised = 0;
            control.PatternLinesChanged += (s, e) => raised++;

            // Only the first constructor argument differs from the current item's line count; here
            // 10 stays 10, so no event is raised.
            control.Configuration = new ConfigurationItem(10, 30, 8);
            Assert.Equal(0, raised);
            control.Configuration = new ConfigurationItem(12, 30, 8);
            Assert.Equal(1, raised);
        }

        [Fact]
        public void TextButtonPlacesTextDialogImage()
        {
            var item = new ConfigurationItem(16, 60, 8);
            var control = new DrawControl(item) { Dock = DockStyle.Fill };
            // The form is sized to the control so the docked control keeps its size.
            var form = new Form { ClientSize = control.Size };
            form.Controls.Add(control);
            form.Show();

            // The dialog is modal: a timer types into it and presses its place button.
            Bitmap text = null;
            // A WinForms timer ticks on the UI thread, and the modal dialog's message loop keeps
            // it ticking while PerformClick below waits.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.OfType<TextDialog2>().FirstOrDefault();
                // Ticks before the dialog opens do nothing; the timer stops at the first tick that
                // finds it, so the text is typed once.
                if (dialog == null) return;
                timer.Stop();
                dialog.Controls.Find("boxLetters", true)[0].Text = "H";
                ((Button)dialog.Controls.Find("boxPlaceButton", true)[0]).PerformClick();
                text = (Bitmap)dialog.TextImage;
            };
            timer.Start();
            ((Button)control.Controls.Find("boxTextButton", true)[0]).PerformClick();
            form.Close();

            // Each 6-pixel cell of the text image lit at (1, 1) becomes a white point at column x.
            var scaled = item.GetScaledImage();
            int lit = 0;
            // A cell is lit when the pixel at (1, 1) inside it has alpha above 125. For example, a
            // 30-pixel-wide image gives 5 columns, each checked over 16 rows.
            for (int x = 0; x < text.Width / 6; x++)
                for (int y = 0; y < 16; y++)
                {
                    bool on = text.GetPixel(x * 6 + 1, y * 6 + 1).A > 125;
                    lit += on ? 1 : 0;
                    Assert.Equal((on ? Color.White : Color.Black).ToArgb(), Argb(scaled, x, y));
                }
            // Guards against an all-black result, which would match a text image with nothing lit.
            Assert.NotEqual(0, lit);
        }

        /// <summary>
        /// Shows a text dialog (TextDialog2 when second) for an item of the given line count.
        /// </summary>
        private static Form NewTextDialog(bool second, int lines = 16)
        {
            var item = new ConfigurationItem(lines, 60, 8);
            var font = new Font(FontFamily.GenericSansSerif, 12);
            Form dialog = second ? (Form)new TextDialog2(item, font, 6, lines, Color.White) : new TextDialog(item, font, 6, lines, Color.White);
            dialog.Show();
            return dialog;
        }

        /// <summary>
        /// Sets the height (when above 0), then types each text in turn into the dialog.
        /// </summary>
        private static Form Type(Form dialog, int height, params string[] texts)
        {
            // A height of 0 leaves boxHeight as it is.
            if (height > 0)
                ((NumericUpDown)dialog.Controls.Find("boxHeight", true)[0]).Value = height;
            // Each text replaces the whole box text, so a later text acts as an edit of the one
            // before it.
            foreach (var text in texts)
                dialog.Controls.Find("boxLetters", true)[0].Text = text;
            return dialog;
        }

        /// <summary>
        /// The dialog's canvas as painted; the dialog is disposed.
        /// </summary>
        private static Bitmap Canvas(Form dialog)
        {
            var canvas = dialog.Controls.Find("boxCanvas", true)[0];
            var bitmap = new Bitmap(canvas.Width, canvas.Height);
            // DrawToBitmap renders the canvas as it paints itself, not a stored image.
            canvas.DrawToBitmap(bitmap, new Rectangle(Point.Empty, canvas.Size));
            dialog.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Presses the place button and returns the dialog's image; the dialog is disposed.
        /// </summary>
        private static Bitmap Place(Form dialog)
        {
            ((Button)dialog.Controls.Find("boxPlaceButton", true)[0]).PerformClick();
            var second = dialog as TextDialog2;
            // TextImage is read through whichever dialog type was built.
            var text = (Bitmap)(second != null ? second.TextImage : ((TextDialog)dialog).TextImage);
            dialog.Dispose();
            return text;
        }

        private static void AssertSameImage(Bitmap expected, Bitmap actual)
        {
            Assert.Equal(expected.Size, actual.Size);
            for (int x = 0; x < expected.Width; x++)
                for (int y = 0; y < expected.Height; y++)
                    Assert.True(expected.GetPixel(x, y) == actual.GetPixel(x, y), "pixel " + x + ", " + y);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EditedTextIsDrawnLikeTypedText(bool second)
        {
            // A letter inserted in the middle, and one letter replaced by another.
            AssertSameImage(Canvas(Type(NewTextDialog(second), 0, "HLi")), Canvas(Type(NewTextDialog(second), 0, "Hi", "HLi")));
            // Typing "i" directly must place the same image as typing "H" and then replacing it
            // with "i".
            AssertSameImage(Place(Type(NewTextDialog(second), 0, "i")), Place(Type(NewTextDialog(second), 0, "H", "i")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TextPlacedAfterHeightChangeIsDrawnAtNewHeight(bool second)
        {
            // Setting height 20 before typing "H" must place the same image as setting it after.
            AssertSameImage(Place(Type(NewTextDialog(second), 20, "H")), Place(Type(Type(NewTextDialog(second), 0, "H"), 20)));
        }

        [Theory]
        [InlineData(false, "-", 16)]
        [InlineData(true, "-", 16)]
        [InlineData(false, ".", 50)]
        [InlineData(true, ".", 50)]
        public void FlatGlyphIsPlaced(bool second, string glyph, int height)
        {
            // At height 16 the dash is two rows high; at height 50 the period lies far below the top.
            var text = Place(Type(NewTextDialog(second, 60), height, glyph));
            // Any pixel with alpha above 125 counts, so even a glyph one or two rows high passes.
            int lit = 0;
            for (int x = 0; x < text.Width; x++)
                for (int y = 0; y < text.Height; y++)
                    lit += text.GetPixel(x, y).A > 125 ? 1 : 0;
            Assert.NotEqual(0, lit);
        }
    }
}
