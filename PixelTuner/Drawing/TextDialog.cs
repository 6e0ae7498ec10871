/*
 * Renders typed text as a grid of colored squares, previews it on a black canvas and, when the
 * place button is pressed, draws the same text into a new bitmap that TextImage returns. Each
 * character is drawn by GDI+ into a scratch bitmap, then Pexelate turns every inked pixel into a
 * PointSize square, FindSourceRect trims the empty columns and DrawLetter copies the trimmed strip
 * to the current x position. The state that ties these steps together is position, the pixel x of
 * the next letter; _displayedText, the text already on the canvas; _font and _topCorrection,
 * rebuilt by UpdateFontStyle; and _tempImage, the off-screen canvas that Paint copies to the
 * screen. A change of font, height or spacing clears the canvas and redraws the whole text, while
 * typing at the end only draws the new characters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PixelTuner.Drawing
{
    public partial class TextDialog : Form
    {
        /// <summary>
        /// Static, so the value passed to the last constructor call is shared by every instance,
        /// and CursorStartPosition follows it.
        /// </summary>
        public static int PointSize = 6; // dots in one color square
        /// <summary>
        /// A left margin of two squares: 12 pixels at PointSize 6. Each full redraw restarts
        /// position here.
        /// </summary>
        public static int CursorStartPosition { get { return 2 * PointSize; } }
        /// <summary>
        /// Recomputed in the constructor from the canvas width, e.g. 1052 / 6 = 175 squares, and
        /// used with PointSize for the width of _tempImage.
        /// </summary>
        private int PatternLength = 116; // max pattern length in square units
        private const int _cursorDelta = 1; // pixels

        /// <summary>
        /// Font size in pixels (the font is built with GraphicsUnit.Pixel). It is derived from the
        /// height in squares through _pointsToEMSize.
        /// </summary>
        private float emSize = 14.0f;
        /// <summary>
        /// The text last drawn by DrawText; boxLetters_TextChanged compares against it to tell an
        /// append from an edit.
        /// </summary>
        private string _displayedText = "";
        private int _targetPointSize = 6;  // размер точки в конечном объекте
        private int _linesCount = 25;
        private ConfigurationItem _item;
        private Color GridColorLight = Color.FromArgb(255, 60, 60, 60);
        private Color _drawColor = Color.White;

        private bool _cursorVisible = false;
        private Font _font = new Font("Arial", 24);
        /// <summary>
        /// Rows that Pexelate shifts each glyph up by, so the top of a tall letter lands on row 0
        /// of the canvas.
        /// </summary>
        private int _topCorrection;
        /// <summary>
        /// Off-screen canvas in screen pixels. Every redraw goes here first, and Paint copies it to
        /// boxCanvas.
        /// </summary>
        private Image _tempImage;
        private Rectangle _cursorPosition = new Rectangle(_cursorDelta, 0, 2, 40);
        private System.Drawing.Image _result;
        /// <summary>
        /// Pixel x at which the next letter is drawn. DrawText only ever adds to it; only the
        /// redraw paths and the place button reset it.
        /// </summary>
        private int position = 12;

        /// <summary>
        /// Maps a height in squares (6 to 24) to an emSize in pixels. The constructor also searches
        /// it in reverse to turn emSize back into a height.
        /// </summary>
        private Dictionary<int, float> _pointsToEMSize = new Dictionary<int, float>();

        private void InitDictionary()
        {
            _pointsToEMSize.Clear();
            _pointsToEMSize.Add(6, 8);
            _pointsToEMSize.Add(7, 10);
            _pointsToEMSize.Add(8, 11);
            _pointsToEMSize.Add(9, 12);
            _pointsToEMSize.Add(10, 14);
            _pointsToEMSize.Add(11, 15);
            _pointsToEMSize.Add(12, 16);
            _pointsToEMSize.Add(13, 18);
            _pointsToEMSize.Add(14, 19);
            _pointsToEMSize.Add(15, 20);
            _pointsToEMSize.Add(16, 22);
            _pointsToEMSize.Add(17, 23);
            _pointsToEMSize.Add(18, 24);
            _pointsToEMSize.Add(19, 26);
            _pointsToEMSize.Add(20, 27);
            _pointsToEMSize.Add(21, 29);
            _pointsToEMSize.Add(22, 30);
            _pointsToEMSize.Add(23, 31);
            _pointsToEMSize.Add(24, 32);
        }

        public Image TextImage
        {
            get { return _result; }
        }

        /// <summary>
        /// The order matters: the controls must exist before boxCanvas.Width is read, and PointSize
        /// must be set before PatternLength, the canvas bitmap and the cursor rectangle are sized
        /// from it. _item must not be null, because MakeImage reads _item.PatternLines.
        /// </summary>
        public TextDialog(ConfigurationItem item, Font initialValues, int pointSize, int linesCount, Color c)
        {
            _drawColor = c;
            _item = item;
            _linesCount = linesCount;
            InitDictionary();
            InitializeComponent();
            PointSize = pointSize;
            PatternLength = boxCanvas.Width / PointSize;
            MakeImage();
            InitControls();
            _cursorPosition = new Rectangle(CursorStartPosition + _cursorDelta, 0, 2, (int)boxHeight.Value * PointSize);
            position = CursorStartPosition;
            // Choosing the family and style from initialValues raises their change handlers, which
            // rebuild _font and redraw.
            boxFontFamily.SelectedIndex = boxFontFamily.FindString(initialValues.FontFamily.Name);
            boxFontType.SelectedIndex = boxFontType.FindString(initialValues.Style.ToString());
            // Converts the starting emSize back to a height. With emSize 14 the search finds key
            // 10. Setting boxHeight then runs boxHeight_ValueChanged, which sets emSize from the
            // table and rebuilds the font.
            if (_pointsToEMSize.ContainsValue(emSize))
            {
                foreach (var pair in _pointsToEMSize)
                    if (pair.Value == emSize)
                    {
                        boxHeight.Value = pair.Key;
                        break;
                    }
            }
            else
            {
                // The inverse of the fallback in boxHeight_ValueChanged (emSize = height + 8).
                boxHeight.Value = (int)emSize - 8;
            }
            boxCanvas.Paint += new PaintEventHandler(boxCanvas_Paint);
            FillCanvas(Color.Black);
            boxCanvas.Invalidate();
            cursorTimer.Start();
        }

        /// <summary>
        /// Toggles the cursor every 500 ms interval, so it blinks on and off once a second.
        /// </summary>
        private void cursorTimer_Tick(object sender, EventArgs e)
        {
            if (!_cursorVisible)
            {
                DrawCursor();
            }
            else
            {
                HideCursor();
            }
            cursorTimer.Start();
        }

        /// <summary>
        /// Erases the cursor by painting black into _tempImage at the cursor rectangle and
        /// repainting that area. Anything drawn under the cursor rectangle is blacked out too.
        /// </summary>
        private void HideCursor()
        {
            _cursorVisible = false;
            if (_tempImage == null)
            {
                return;
            }
            Graphics g = Graphics.FromImage(_tempImage);
            using (var brush = new SolidBrush(Color.Black)) g.FillRectangle(brush, _cursorPosition);
            boxCanvas.Invalidate(_cursorPosition);
            g.Dispose();
        }

        /// <summary>
        /// Draws on the control's surface rather than into _tempImage, so the next Paint of that
        /// area wipes the cursor even before HideCursor runs.
        /// </summary>
        private void DrawCursor()
        {
            Graphics g = boxCanvas.CreateGraphics();
            using (var brush = new SolidBrush(GridColorLight)) g.FillRectangle(brush, _cursorPosition);
            g.Dispose();
            _cursorVisible = true;
        }

        /// <summary>
        /// Lists every installed font family. Styles are only filled in when binding leaves a
        /// family selected, because UpdateFontStylesBox casts SelectedItem to FontFamily.
        /// </summary>
        private void InitControls()
        {
            boxFontFamily.DataSource = FontFamily.Families;
            boxFontFamily.DisplayMember = "Name";
            if (boxFontFamily.SelectedItem == null)
            {
                return;
            }
            UpdateFontStylesBox();
        }

        /// <summary>
        /// Offers only the FontStyle values that the selected family supports. This way the Font
        /// built in UpdateFontStyle uses a style the family has.
        /// </summary>
        private void UpdateFontStylesBox()
        {
            System.Array faceStyles = Enum.GetValues(typeof(FontStyle));
            List<FontStyle> styles = new List<FontStyle>();
            foreach (FontStyle style in faceStyles)
            {
                if ((boxFontFamily.SelectedItem as FontFamily).IsStyleAvailable(style))
                {
                    styles.Add(style);
                }
            }
            boxFontType.DataSource = styles;
        }

        /// <summary>
        /// The cached canvas is drawn first and the grid over it, so the grid lines stay visible
        /// over the letters.
        /// </summary>
        private void boxCanvas_Paint(object sender, PaintEventArgs e)
        {
            if (_item == null)
            {
                return;
            }
            e.Graphics.DrawImage(_tempImage, 0, 0);
            DrawGrid(e.Graphics);
        }

        private void MakeImage()
        {
            _tempImage = new Bitmap(PatternLength * PointSize, _item.PatternLines * PointSize);
            Graphics g = Graphics.FromImage(_tempImage);
            g.FillRectangle(new SolidBrush(Color.Black),
                new Rectangle(0, 0, _tempImage.Width, _tempImage.Height));
            g.Dispose();
        }

        /// <summary>
        /// Clears the whole canvas to one color. The redraw paths call it before resetting text so
        /// old letters do not remain.
        /// </summary>
        private void FillCanvas(Color color)
        {
            if (_tempImage == null)
            {
                return;
            }
            Graphics g = Graphics.FromImage(_tempImage);
            g.FillRectangle(new SolidBrush(color),
                           0,
                           0,
                           PatternLength * PointSize,
                           _item.PatternLines * PointSize);
            boxCanvas.Invalidate();
            g.Dispose();
        }

        /// <summary>
        /// Colors the grid cell under a pixel point and repaints it at once, not on the next idle
        /// paint.
        /// </summary>
        private void FillPixel(Color c, int x, int y)
        {
            if (_tempImage == null)
            {
                return;
            }
            Graphics g = Graphics.FromImage(_tempImage);
            Rectangle r = GetSquare(x, y);
            g.FillRectangle(new SolidBrush(c), r);
            boxCanvas.Invalidate(r);
            boxCanvas.Update();
        }

        /// <summary>
        /// Vertical lines every PointSize pixels, _linesCount squares tall, and _linesCount
        /// horizontal lines across the canvas. All are one pixel in the grid color.
        /// </summary>
        private void DrawGrid(Graphics graphics)
        {
            if (graphics == null)
            {
                return;
            }
            for (int x = 0; x < boxCanvas.Width; x++)
            {
                graphics.DrawLine(new Pen(GridColorLight),
                    x * PointSize, 0, x * PointSize, PointSize * _linesCount);
            }
            for (int y = 0; y < _linesCount; y++)
            {
                graphics.DrawLine(new Pen(GridColorLight),
                    0, y * PointSize, boxCanvas.Width, y * PointSize);
            }
        }

        /// <summary>
        /// A point lying exactly on a grid line (remainder 0) counts as part of the square before
        /// it. The rectangle is inset by one pixel so it leaves the grid lines uncovered. At
        /// PointSize 6, x = 13 gives column 2 and X = 13, while x = 12 gives column 1 and X = 7,
        /// each 5 pixels wide.
        /// </summary>
        private Rectangle GetSquare(int x, int y)
        {
            int indexX = x / PointSize;
            if (x % PointSize == 0)
            {
                indexX--;
            }
            int indexY = y / _item.PointSize;
            if (y % PointSize == 0)
            {
                indexY--;
            }
            Rectangle r = new Rectangle(indexX * PointSize + 1,
                                        indexY * PointSize + 1,
                                        PointSize - 1,
                                        PointSize - 1);
            return r;

        }

        #region Event Handlers

        /// <summary>
        /// A new family can support different styles, so the style list is rebuilt before the font
        /// is. Focus goes back to the text box so typing continues.
        /// </summary>
        private void boxFontFamily_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateFontStylesBox();
            UpdateFontStyle();
            boxLetters.Select();
        }

        /// <summary>
        /// Renders "Q" to find the first row the font inks at this size. Pexelate shifts every
        /// letter up by that many rows. GraphicsUnit.Pixel makes emSize a size in pixels. The text
        /// already typed is then redrawn from the start in the new font, so the canvas and the
        /// position that the place button sizes its image by match it.
        /// </summary>
        private void UpdateFontStyle()
        {
            Font oldFont = _font;
            _font = new Font(boxFontFamily.SelectedItem as FontFamily, emSize, (FontStyle)boxFontType.SelectedItem, GraphicsUnit.Pixel);
            oldFont.Dispose();
            // A new Bitmap starts fully transparent, so testing alpha rather than color finds ink
            // whatever brush color is used.
            Bitmap b = new Bitmap(50, 50);
            Graphics g = Graphics.FromImage(b);
            using (var brush = new SolidBrush(Color.White)) g.DrawString("Q", _font, brush, new PointF(0, 0));
            g.Dispose();
            // If no pixel is inked, the correction stays at the full height of 50.
            int firstLineIndex = b.Height;
            for (int i = 0; i < b.Width; i++)
            {
                for (int j = 0; j < b.Height; j++)
                {
                    if (b.GetPixel(i, j).A > 125 && j < firstLineIndex)
                    {
                        firstLineIndex = j;
                    }
                }
            }
            _topCorrection = firstLineIndex;
            b.Dispose();
            position = CursorStartPosition;
            FillCanvas(Color.Black);
            using (Graphics gText = Graphics.FromImage(_tempImage)) DrawText(gText, boxLetters.Text, PointSize);
        }

        private void boxCanvas_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
        }

        private void boxFontType_SelectedIndexChanged(object sender, EventArgs e)
        {
            boxLetters.Select();
            UpdateFontStyle();
        }

        /// <summary>
        /// Heights from 6 to 24 come from the table. Larger ones use height + 8: a height of 30
        /// gives emSize 38. The cursor is resized to the new height before the text is redrawn.
        /// </summary>
        private void boxHeight_ValueChanged(object sender, EventArgs e)
        {
            boxLetters.Select();
            if ((int)boxHeight.Value > 5 && (int)boxHeight.Value < 25)
            {
                emSize = _pointsToEMSize[(int)boxHeight.Value];
            }
            else
            {
                emSize = (int)boxHeight.Value + 8;
            }
            _cursorPosition = new Rectangle(_cursorPosition.X, _cursorPosition.Y, _cursorPosition.Width, PointSize * (int)boxHeight.Value);
            UpdateFontStyle();
        }

        /// <summary>
        /// Spacing changes every gap, so the whole text is redrawn from the start.
        /// </summary>
        private void boxSpacing_ValueChanged(object sender, EventArgs e)
        {
            boxLetters.Select();
            position = CursorStartPosition;
            FillCanvas(Color.Black);
            using (Graphics g = Graphics.FromImage(_tempImage)) DrawText(g, boxLetters.Text, PointSize);
        }

        /// <summary>
        /// The scale controls only hand focus back to the text box. Their values are read in
        /// DrawLetter but do not change the drawing.
        /// </summary>
        private void boxHScale_ValueChanged(object sender, EventArgs e)
        {
            boxLetters.Select();
        }

        private void boxVScale_ValueChanged(object sender, EventArgs e)
        {
            boxLetters.Select();
        }

        private void splitContainer_Panel1_MouseDown(object sender, MouseEventArgs e)
        {
            boxLetters.Select();
        }

        private void TextDialog_MouseDown(object sender, MouseEventArgs e)
        {
            boxLetters.Select();
        }

        /// <summary>
        /// Redraws the canvas from the text box, drawing in full or only the newly appended
        /// characters.
        /// </summary>
        private void boxLetters_TextChanged(object sender, EventArgs e)
        {
            if (!boxLetters.Text.StartsWith(_displayedText, StringComparison.Ordinal))
            {
                // A shorter text, or one with characters inserted or replaced, forces a full
                // redraw from the start, because position only ever grows.
                position = CursorStartPosition;
                FillCanvas(Color.Black);
                using (Graphics g = Graphics.FromImage(_tempImage)) DrawText(g, boxLetters.Text, PointSize);
            }
            else
            {
                // A text that extends the last drawn text is treated as an append. Only the
                // characters past _displayedText.Length are drawn, continuing from the current
                // position.
                string newText = boxLetters.Text.Substring(_displayedText.Length);
                using (Graphics g = Graphics.FromImage(_tempImage)) DrawText(g, newText, PointSize);
            }
        }


        /// <summary>
        /// Each character moves position on by the letter's returned width plus the spacing in
        /// squares times targetPointSize. With spacing 2 and a target of 6, that is 12 pixels
        /// between letters. The cursor follows position.
        /// </summary>
        private void DrawText(Graphics g, string text, int targetPointSize)
        {
            for (int i = 0; i < text.Length; i++)
            {
                position += DrawLetter(g, text[i], _font, targetPointSize, (int)boxHeight.Value, position)
                         + ((int)boxSpacing.Value) * targetPointSize;
                _cursorPosition = new Rectangle(position + _cursorDelta, _cursorPosition.Y, _cursorPosition.Width, _cursorPosition.Height);
            }
            // Records the whole text box, not only the text argument, because the append path
            // passes just the new tail.
            _displayedText = boxLetters.Text;
            boxCanvas.Invalidate();
        }

        /// <summary>
        /// Returns the pixel advance for this letter. A trimmed width of 29 at pointSize 6 becomes
        /// (29 / 6 + 1) * 6 = 30. A width that is already a multiple still gains a full square: 30
        /// becomes 36.
        /// </summary>
        private int DrawLetter(Graphics g, char letter, Font font, int pointSize, int height, int position)
        {
            // The glyph is drawn at (0, 0) on a 200 by 200 scratch bitmap. Any part of a larger
            // glyph falls outside it and is cut off.
            Bitmap b = new Bitmap(200, 200);
            Graphics gLetter = Graphics.FromImage(b);
            using (var brush = new SolidBrush(_drawColor))
                gLetter.DrawString(letter.ToString(),
                                  font,
                                  brush,
                                  new PointF(0, 0));
            gLetter.Dispose();

            float xScale = (float)boxHScale.Value / 100;
            float yScale = (float)boxVScale.Value / 100;

            Bitmap scaled = Pexelate(b, pointSize);
            b.Dispose();
            Rectangle r = FindSourceRect(scaled);
            r = new Rectangle(r.X, r.Y, 
                              (r.Width / pointSize + 1) * pointSize,
                              r.Height);
            g.DrawImage(scaled, 
                        new Point[] { new Point(position, 0), 
                                      new Point(position + r.Width), 
                                      new Point(position, r.Height) },
                        r, GraphicsUnit.Pixel);
            scaled.Dispose();
            return r.Width;
        }

        /// <summary>
        /// Each scratch pixel with alpha above 125 becomes one filled pointSize square in
        /// _drawColor. It is moved right by 25 squares and up by _topCorrection rows. The result is
        /// pointSize times taller than the source: 1200 pixels at pointSize 6.
        /// </summary>
        private Bitmap Pexelate(Bitmap b, int pointSize)
        {
            #region Trim: define black borders 
            // Starts at the scratch width; for the square 200 by 200 bitmap this equals its
            // height.
            int yTop = b.Width;
            int yBottom = 0;
            int xRight = 0;
            for (int i = 0; i < b.Width; i++)
            {
                for (int j = 0; j < b.Height; j++)
                {
                    Color c = b.GetPixel(i, j);
                    if (c.A > 125)
                    {
                        if (j < yTop)
                            yTop = j;
                        if (j > yBottom)
                            yBottom = j;
                        if (i > xRight)
                            xRight = i;
                    }
                }
            }
            #endregion

            // The fallback of 24 rows applies when the glyph is blank or only one pixel row tall.
            int height = (yBottom > yTop) ? yBottom - yTop : 24;
            Rectangle drawRect = new Rectangle(0, 0, pointSize, pointSize);
            // The scale falls as the font grows: emSize 16 gives 15. With a 12-row glyph and
            // pointSize 6 the bitmap is 15*12*6 = 1080 pixels wide. It is never narrower than the
            // rightmost inked column after the 25-square shift, so a flat glyph such as a dash fits.
            float coef = 1f / emSize * 240f;
            Bitmap resultBitmap = new Bitmap(Math.Max((int)coef * height, xRight + 26) * pointSize, b.Height * pointSize);
            Graphics resultGraphics = Graphics.FromImage(resultBitmap);

            for (int i = 0; i < b.Width; i++)
            {
                for (int j = 0; j < b.Height; j++)
                {
                    Color c = b.GetPixel(i, j);
                    if (c.A > 125)
                    {
                        drawRect.X = (i + 25) * pointSize;
                        drawRect.Y = (j - _topCorrection) * pointSize;
                        using (var brush = new SolidBrush(_drawColor))
                            resultGraphics.FillRectangle(brush,
                                                         drawRect);
                    }
                }
            }
            resultGraphics.Dispose();
            return resultBitmap;
        }

        /// <summary>
        /// Finds the horizontal span of inked columns and keeps the full height. The left border is
        /// the smallest first-inked column over all rows. The right gap is counted from the right
        /// edge. With ink in columns 150 to 179 the rectangle starts at 150 and is 29 wide.
        /// </summary>
        private Rectangle FindSourceRect(Bitmap b)
        {
            ////реализация поиска void-областей в рисунке и размеры нового Rectangle-а
            int leftBorder = b.Width;
            int rightBorder = b.Width;
            int height = b.Height;
            for (int j = 0; j < b.Height; j++)
            {
                for (int i = 0; i < b.Width; i++)
                {
                    Color c = b.GetPixel(i, j);
                    if (c.A > 125)
                    {
                        if (i < leftBorder)
                        {
                            leftBorder = i;
                        }
                        else break;
                    }
                }
            }
            // A glyph with no ink, such as a space, gets a fixed width of four squares: 24 pixels
            // at PointSize 6.
            if (leftBorder == b.Width)
            {
                return new Rectangle(0, 0, 4 * PointSize, b.Height);
            }
            for (int j = 0; j < b.Height; j++)
            {
                for (int i = b.Width - 1; i >= 0; i--)
                {
                    if (b.GetPixel(i, j).A > 125)
                    {
                        if (b.Width - i >= rightBorder)
                        {
                            break;
                        }
                        else
                        {
                            rightBorder = b.Width - i;
                            break;
                        }
                    }
                }
            }
            return new Rectangle(leftBorder, 0, b.Width - leftBorder - rightBorder, height);
        }

        private Rectangle CalcDestinationRect(Bitmap b, Rectangle sourceRect, int position, int pointSize, float xScale, float yScale)
        {
            return new Rectangle(position, 0, (int)((sourceRect.Width) * pointSize * xScale), (int)(sourceRect.Height * pointSize * yScale));
        }

        private void TextDialog_Click(object sender, EventArgs e)
        {
            boxLetters.Select();
        }

        private void TextDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// The width is counted in squares and rescaled to _targetPointSize. With position 300 and
        /// PointSize 6 that is 50 squares, or 300 pixels. The text is then drawn again from x = 0
        /// into _result. The button's DialogResult of OK closes the dialog once this handler
        /// returns.
        /// </summary>
        private void boxPlaceButton_Click(object sender, EventArgs e)
        {
            _result = new Bitmap((position / PointSize * _targetPointSize),
                                 (_tempImage.Height / PointSize * _targetPointSize));
            position = 0;
            using (Graphics g = Graphics.FromImage(_result)) DrawText(g, boxLetters.Text, _targetPointSize);
        }

        #endregion




    }
}
