using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PixelTuner.Drawing
{
    public partial class TextDialog2 : Form
    {
        /// <summary>
        /// Pixels between the end of the text and the text cursor; also the inset of a marked square
        /// </summary>
        private const int _cursorDelta = 1;

        /// <summary>
        /// The ConfigurationItem corresponding to the current item
        /// </summary>
        private ConfigurationItem _item;

        /// <summary>
        /// Indicates whether if the cursor is currently being drew
        /// </summary>
        bool _cursorVisible = false;

        /// <summary>
        /// Used to evade bug while calculation line's heigth
        /// </summary>
        int _topCorrection = 0;
            
        /// <summary>
        /// Temporary image used as a template while the dialog is being shown
        /// </summary>
        private Image _tempImage;

        /// <summary>
        /// An image that will be returned to the Editor form
        /// </summary>
        private Image _result = null;

        /// <summary>
        /// The image the dialog is to return
        /// </summary>
        public Image TextImage
        {
            // Stays null until the place button builds the image, so a dialog closed any other way
            // hands back null.
            get { return _result; }
        }

        //the count of pixels of a letter horizontally
        int PatternLength = 116;

        //current EMSize that corresponds to the size of letters in the dialog
        float emSize = 14f;

        //the text displayed on the image in the form
        string _displayedText = "";

        /// <summary>
        /// The size of the letters target (for the single selected page) is to be drew
        /// </summary>
        int _targetPointSize = 6;

        //Filling dictionary that corresponds to the various PointSizes appropriate EMSize
        private void InitDictionary()
        {
            // Cleared first so a second call does not throw on duplicate keys. Keys are heights in
            // grid cells from 6 to 24, and values are pixel em sizes, so height 12 maps to 16.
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

        //the maximum number of lines
        int _linesCount = 25;

        /// <summary>
        /// Static, so every dialog shares it and each constructor overwrites it.
        /// CursorStartPosition follows the most recent value.
        /// </summary>
        static int PointSize = 6;

        /// <summary>
        /// Returns the x-coordinate of the cursor
        /// </summary>
        public static int CursorStartPosition { get { return 2 * PointSize; } }

        //the color to use when griding and as a param to Graphics.FillRectangle
        Color GridColorLight = Color.FromArgb(255, 60, 60, 60);

        //text color
        Color _drawColor = Color.White;

        //the Font used when drawing the letter on the image
        Font _font = new Font( "Arial", 24 );

        //the position of the cursor in 
        Rectangle _cursorPosition = new Rectangle
        { 
            X = _cursorDelta, Y = 0, Width = 2, Height = 40
        };

        /// <summary>
        /// X of the next letter in canvas pixels. DrawText advances it, and a full redraw resets it
        /// to CursorStartPosition.
        /// </summary>
        int position = 12;

        /// <summary>
        /// A dictionary containing correspondence
        /// between pixel values and EMSizes
        /// </summary>
        Dictionary<int, float> _pointsToEMSize = new Dictionary<int, float>();


        /// <summary>
        /// Order matters here. boxCanvas exists only after InitializeComponent, and PointSize must
        /// be set before PatternLength and MakeImage read it. With the designer canvas width 1052
        /// and point size 6, PatternLength is 175 cells.
        /// </summary>
        public TextDialog2( ConfigurationItem item, Font initialValues,
            int pointSize, int linesCount, Color c )
        {
            _drawColor = c;
            _item = item;
            _linesCount = linesCount;            

            // Filled before any control value is set, because setting boxHeight below raises its
            // handler, which indexes this dictionary.
            InitDictionary();
            InitializeComponent();
            PointSize = pointSize;
            PatternLength = boxCanvas.Width / PointSize;
            MakeImage();

            //initing controls
            InitControls();

            //cursor position
            _cursorPosition = new Rectangle(CursorStartPosition + _cursorDelta, 0, 2, (int)boxHeight.Value * PointSize);
            position = CursorStartPosition;

            //init control states
            boxFontFamily.SelectedIndex = boxFontFamily.FindString( initialValues.FontFamily.Name );
            boxFontType.SelectedIndex = boxFontType.FindString(initialValues.Style.ToString());
            // emSize still holds its field value here, so with 14 the lookup finds height 10. The
            // values are whole numbers stored as floats, so the equality test is exact.
            if (_pointsToEMSize.ContainsValue(emSize))
            {
                foreach( KeyValuePair<int, float> keyValuePair in _pointsToEMSize )
                {
                    if (keyValuePair.Value == emSize)
                    {
                        boxHeight.Value = keyValuePair.Key;
                        break;
                    }
                }
            }
            else
            {
                // Inverse of the plus-8 rule that boxHeight_ValueChanged uses outside the table.
                boxHeight.Value = (int)emSize - 8;
            }

            boxCanvas.Paint += new PaintEventHandler(boxCanvas_Paint); //subscribe paint event            
            FillCanvas(Color.Black);
            boxCanvas.Invalidate();

            
            // With the 500 ms designer interval, each tick flips the cursor, so it blinks once a
            // second.
            cursorTimer.Start();
        }

        //cursor ticks
        private void cursorTimer_Tick(object sender, EventArgs e)
        {
            if (!_cursorVisible)            
                DrawCursor();
            else
                HideCursor();
            cursorTimer.Start();
        }

        /// <summary>
        /// Removes the cursor from the image and painter
        /// </summary>
        private void HideCursor()
        {
            // The cursor is drawn only on screen, never into _tempImage. Blacking its rectangle in
            // the image and invalidating lets the next paint cover it.
            _cursorVisible = false;
            if (_tempImage == null)
                return;
            Graphics g = Graphics.FromImage(_tempImage);
            using (var brush = new SolidBrush(Color.Black)) g.FillRectangle(brush, _cursorPosition);
            boxCanvas.Invalidate(_cursorPosition);
            g.Dispose();
        }

        /// <summary>
        /// Draws a cursor on the image and painter
        /// </summary>
        private void DrawCursor()
        {
            // Paints straight onto the panel, so any repaint of this area removes the cursor until
            // the next tick.
            Graphics g = boxCanvas.CreateGraphics();
            using (var brush = new SolidBrush(GridColorLight)) g.FillRectangle(brush, _cursorPosition);
            g.Dispose();
            _cursorVisible = true;
        }


        private void InitControls()
        {
            // Binding the list raises the family handler, which fills the styles and builds the
            // font.
            boxFontFamily.DataSource = FontFamily.Families;
            boxFontFamily.DisplayMember = "Name";

            // With no families installed, nothing is selected and the style box stays empty.
            if (boxFontFamily.SelectedItem == null)
                return;

            UpdateFontStylesBox();
        }

        
       
      
        /// <summary>
        /// Sets up the font styles available fron the currently
        /// selected font family
        /// </summary>
        private void UpdateFontStylesBox()
        {
            // Only the single named values are listed, so combinations such as bold italic are
            // never offered.
            Array styles = Enum.GetValues(typeof(FontStyle));
            List<FontStyle> stylesToDisplay = new List<FontStyle>();
            foreach( FontStyle style in styles )
            {
                if ((boxFontFamily.SelectedItem as FontFamily).IsStyleAvailable(style))
                    stylesToDisplay.Add(style);
            }
            // Rebinding raises the style box handler, which rebuilds the font.
            boxFontType.DataSource = stylesToDisplay;
        }

        /// <summary>
        /// Event handler for paint event
        /// </summary>
        private void boxCanvas_Paint(object sender, PaintEventArgs e)
        {
            if (_item == null)
                return;
            
            // The image is drawn first and the grid on top, so the lines stay visible over lit
            // cells.
            e.Graphics.DrawImage(_tempImage, 0, 0);

            DrawGrid(e.Graphics);
        }


        /// <summary>
        /// Inits the _tempImage with _item's properties
        /// </summary>
        private void MakeImage()
        {
            // One image pixel per canvas pixel, so 175 cells at point size 6 give a width of 1050.
            _tempImage = new Bitmap( PatternLength * PointSize, _item.PatternLines * PointSize );
            Graphics g = Graphics.FromImage(_tempImage);
            g.FillRectangle(new SolidBrush(Color.Black), new Rectangle(0, 0, _tempImage.Width, _tempImage.Height));
            g.Dispose();            
        }

        /// <summary>
        /// Fills the _tempImage with the specified color
        /// </summary>
        private void FillCanvas( Color color )
        {
            if (_tempImage == null)
                return;
          
            Graphics g = Graphics.FromImage(_tempImage);
            g.FillRectangle(new SolidBrush( color ), 0, 0, PatternLength * PointSize, _item.PatternLines * PointSize );
            boxCanvas.Invalidate();
            g.Dispose();
        }
        
        private void FillPixel( Color c, int x, int y )
        {         
            if (_tempImage == null)
                return;
            
            Graphics g = Graphics.FromImage(_tempImage);
            Rectangle rect = GetSquare(x, y);
            g.FillRectangle(new SolidBrush(c), rect);
            
            boxCanvas.Invalidate(rect);
            boxCanvas.Update();
        }      

        /// <summary>
        /// Draws grid on the image and the canvas. 
        /// </summary>
        private void DrawGrid( Graphics graphics )
        {
            if( graphics == null )
                return;            
            // Vertical lines fall every PointSize pixels and are long enough for _linesCount rows.
            for (int i = 0; i < boxCanvas.Width; i++)
            {
                graphics.DrawLine(new Pen(GridColorLight), i * PointSize, 0, i * PointSize, PointSize * _linesCount );
            }

            for (int i = 0; i < _linesCount; i++)
            {
                graphics.DrawLine(new Pen(GridColorLight), 0, i * PointSize, boxCanvas.Width, i * PointSize);
            }
        }

        /// <summary>
        /// Returns a square in the position of the value click, the square
        /// starts moving from the bottom right corner to the top left
        /// </summary>
        private Rectangle GetSquare(int x, int y)
        {
            // A coordinate exactly on a grid line belongs to the cell before it. At point size 6,
            // x 12 gives column 1 and x 13 gives column 2. The square is inset by _cursorDelta so
            // the grid line stays visible.
            int i = x / PointSize;
            if (x % PointSize == 0) i--;
            int j = y / _item.PointSize;
            if (y % PointSize == 0) j--;

            //square that we gonna mark
            Rectangle rect = new Rectangle(i * PointSize + _cursorDelta,
                            j * PointSize + _cursorDelta,
                            PointSize - _cursorDelta, PointSize - _cursorDelta);
            return rect;
        }
    


        //Font family selection changes
        private void boxFontFamily_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateFontStylesBox();
            UpdateFontStyle();
            boxLetters.Select();
        }

        
        /// <summary>
        /// reset the  _topCorrection coefficient
        /// </summary>
        private void UpdateFontStyle()
        {
            // GraphicsUnit.Pixel makes emSize a pixel height rather than points.
            Font oldFont = _font;
            _font = new Font(boxFontFamily.SelectedItem as FontFamily,
                emSize,
                (FontStyle)boxFontType.SelectedItem, GraphicsUnit.Pixel);            
            oldFont.Dispose();

            // Renders a sample Q and finds the first row with ink. Pexelate shifts every letter up
            // by that many cells so glyphs start at the top row.
            Bitmap tb = new Bitmap(50, 50);
            Graphics tg = Graphics.FromImage( tb );
            using (var brush = new SolidBrush(Color.White)) tg.DrawString("Q", _font, brush, new PointF(0, 0));
            tg.Dispose();
            // If nothing is inked, the correction stays at the bitmap height, 50.
            int firstLineIndex = tb.Height;

            for (int x = 0; x < tb.Width; x++)
            {
                for (int y = 0; y < tb.Height; y++)
                {
                    // Alpha above 125 counts as ink, so faint antialiased edges are ignored.
                    if (tb.GetPixel(x, y).A > 125 && y < firstLineIndex)
                    {
                        firstLineIndex = y;
                    }
                }
            }

            _topCorrection = firstLineIndex;            
            tb.Dispose();

            // The text already typed is redrawn from the start in the new font and height, so the
            // canvas and the position that the place button sizes its image by match them.
            position = CursorStartPosition;
            FillCanvas(Color.Black);
            using (Graphics g = Graphics.FromImage(_tempImage)) DrawText(g, boxLetters.Text, PointSize);
        }


        private void boxCanvas_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {             
        }

        
        

        /// <summary>
        /// Occurs when the font type is changed
        /// </summary>
        private void boxFontType_SelectedIndexChanged(object sender, EventArgs e)
        {
            boxLetters.Select();
            UpdateFontStyle();
        }

        /// <summary>
        /// Occurs when the emSize of the letter is changed
        /// </summary>
        private void boxHeight_ValueChanged(object sender, EventArgs e)
        {
            boxLetters.Select();
            // Heights 6 to 24 use the table, and others use height plus 8, so 30 gives 38. The
            // cursor is resized to the new height, so 12 rows at point size 6 make 72 pixels.
            if ((int) boxHeight.Value > 5 && (int) boxHeight.Value < 25 )
                emSize = _pointsToEMSize[(int) boxHeight.Value];
            else
                emSize = (int)boxHeight.Value + 8;
            _cursorPosition = new Rectangle( _cursorPosition.X, _cursorPosition.Y, _cursorPosition.Width, PointSize * (int)boxHeight.Value);
            UpdateFontStyle();
        }

        /// <summary>
        /// Occurs when the distance between letters is changed
        /// </summary>
        private void boxSpacing_ValueChanged(object sender, EventArgs e)
        {
            boxLetters.Select();            
            // Spacing shifts every letter after the first, so the whole text is redrawn from the
            // start.
            position = CursorStartPosition;
            FillCanvas(Color.Black);
            using (Graphics g = Graphics.FromImage(_tempImage)) DrawText(g, boxLetters.Text, PointSize);
            
        }               
   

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
        /// Occurs on the changes of the value of boxLetters
        /// </summary>
        private void boxLetters_TextChanged(object sender, EventArgs e)
        {
            // Only a text that extends the previous one is drawn as an append: the characters past
            // the previous length are drawn at the current position. Any other change (shorter,
            // inserted or replaced characters) triggers a full redraw.
            if (!boxLetters.Text.StartsWith(_displayedText, StringComparison.Ordinal))
            {
                position = CursorStartPosition;
                FillCanvas(Color.Black);
                using (Graphics g = Graphics.FromImage(_tempImage)) DrawText(g, boxLetters.Text, PointSize);
                return;
            }
            

            string textToDraw = boxLetters.Text.Substring(_displayedText.Length);
            using (Graphics g = Graphics.FromImage(_tempImage)) DrawText(g, textToDraw, PointSize);
            }

            /// <summary>
            /// Draws the speciefied text in a specified graphics area
            /// </summary>
            /// <param name="g">The Graphics area to draw text on</param>
            /// <param name="text">The text to be drew</param>
            /// <param name="targetPointSize">The size of the letters target (for the single selected page) is to be drew</param>
        private void DrawText( Graphics g, string text, int targetPointSize)
        {
            // Each letter advances position by its width plus the spacing in cells. A 42 px letter
            // with spacing 2 at point size 6 moves it 54 px. The cursor follows one pixel to the
            // right.
            for( int i = 0; i < text.Length; i++ )
            {
                position += DrawLetter(g, text[i], _font, targetPointSize,
                    (int)boxHeight.Value, position) + (int)boxSpacing.Value * targetPointSize; //spacing            
                _cursorPosition = new Rectangle(position + _cursorDelta, _cursorPosition.Y, _cursorPosition.Width, _cursorPosition.Height);
            }
            
            // Records the full text, not just the drawn part, so the next change is measured
            // against it.
            _displayedText = boxLetters.Text;
            boxCanvas.Invalidate();
        }


        /// <summary>
        /// Draws a single letter on image
        /// </summary>
        /// <param name="letter">the char to be printed</param>
        /// <param name="font">The font used to print the letter</param>
        /// <param name="pointSize">the PointSize of the letter printed</param>
        /// <param name="height">the height (in points) of the letter printed</param>
        /// <param name="position">the position of the left bottom corner of the letter</param>
        private int DrawLetter( Graphics g, char letter, Font font, int pointSize, int height, int position )
        {            
            //Getting the letter first
            Bitmap bitmap = new Bitmap( 200, 200 );
            // Each character is rendered alone at the top left of a 200 by 200 bitmap before being
            // enlarged.
            Graphics bitmapGraphics = Graphics.FromImage(bitmap);
            using (var brush = new SolidBrush(_drawColor)) bitmapGraphics.DrawString(letter.ToString(), font, brush, new PointF(0, 0));
            bitmapGraphics.Dispose();

            float xScale = (float) boxHScale.Value / 100;
            float yScale = (float) boxVScale.Value / 100;
            //Pexelating the letter  & filling graphics area with it
            Bitmap scaled = Pexelate(bitmap, pointSize);
            bitmap.Dispose();
            Rectangle source = FindSourceRect(scaled);
            // Width is rounded up to whole cells plus one, so an inked width of 40 at point size 6
            // becomes 42.
            source = new Rectangle(source.X, source.Y, (source.Width / pointSize + 1) * pointSize, source.Height);
            // The three points are the upper-left, upper-right and lower-left corners of the
            // target.
            g.DrawImage(scaled, new Point[] { new Point(position, 0), new Point(position + source.Width), new Point(position, source.Height) },
                        source, GraphicsUnit.Pixel);
            scaled.Dispose();
            // The returned width is the horizontal advance in pixels.
            return source.Width;

        }


        /// <summary>
        /// Pexelates an image
        /// </summary>
        /// <param name="pointSize">The pointsize of the result image</param>
        private Bitmap Pexelate( Bitmap b, int pointSize )
        {
            // Starts beyond any row, since the bitmap is square, so the first inked row replaces
            // it.
            int topSourcePosition = b.Width;//set the topmost white pixel
            int bottomSourcePosition = 0;
            int rightSourcePosition = 0;
            Rectangle drawRect = new Rectangle(0, 0, pointSize, pointSize);
            //Getting color and upper, bottom and right bounds
            for (int i = 0; i < b.Width; i++) 
            {
                for (int j = 0; j < b.Height; j++)
                {
                    Color c = b.GetPixel(i, j);
                    if (c.A > 125)
                    {
                        if (j < topSourcePosition) topSourcePosition = j;
                        if (j > bottomSourcePosition) bottomSourcePosition = j;
                        if (i > rightSourcePosition) rightSourcePosition = i;
                    }
                }
            }


            // Fewer than two inked rows, as for a space, fall back to a height of 24.
            int srcHeight = bottomSourcePosition > topSourcePosition ? bottomSourcePosition - topSourcePosition : 24;
            // The cast below truncates only this factor, so em size 14 gives 17. With srcHeight 20
            // at point size 6, the image is 17 × 20 × 6 = 2040 wide and 1200 high. It is never
            // narrower than the rightmost inked column after the 25-cell shift, so a flat glyph
            // such as a dash fits.
            float scale = 1 / emSize * 240;
            Bitmap scaledImage = new Bitmap(Math.Max((int) scale * srcHeight, rightSourcePosition + 26) * pointSize, b.Height * pointSize);
            Graphics dr = Graphics.FromImage(scaledImage);          
            for (int i = 0; i < b.Width; i++) 
            {
                for (int j = 0; j < b.Height; j++)
                {    
                   if (b.GetPixel(i, j).A > 125)
                    {
                        // Every inked source pixel becomes one pointSize square in _drawColor, so
                        // antialiasing is dropped. Rows are shifted up by _topCorrection, and
                        // squares above the bitmap are clipped.
                        drawRect.X = (i + 25) * pointSize; //25 - shift
                        drawRect.Y = (j - _topCorrection) * pointSize;
                        using (var brush = new SolidBrush(_drawColor)) dr.FillRectangle(brush, drawRect);
                    }
                }
            }
            dr.Dispose();
            return scaledImage;
        }

        /// <summary>
        /// Find first and last columns containing white pixels in a 
        /// specified image and return an appropriate part of the image
        /// </summary>
        private Rectangle FindSourceRect( Bitmap b )
        {
            // xLeft ends as the leftmost inked column, and xRight as the distance from the right
            // edge to the rightmost inked column.
            int xLeft = b.Width;
            int xRight = b.Width;
            int yTop = b.Height;

            //Top to bottom search
            for( int i = 0; i < b.Height; i++ )
            {
                for( int j = 0; j < b.Width; j++ )
                {
                    Color c = b.GetPixel(j, i);
                    if( c.A > 125 )
                    {
                        if( j >= xLeft )
                        {
                            break;
                        }
                        xLeft = j;
                        break;
                    }

                }
            }

            if( xLeft == b.Width )
            {                
                // A blank image, such as a space, is given four cells, which is 24 px at point
                // size 6.
                return new Rectangle(0, 0, 4 * PointSize, b.Height);
            }

            //Right to left search            
            for( int i = 0; i < b.Height; i++ )
            {
                for( int j = b.Width - 1; j >= 0; j-- )
                {
                    Color c = b.GetPixel(j, i);
                    if( c.A > 125 )
                    {
                        if( xRight <= b.Width - j )
                        {
                            break;
                        }
                        xRight = b.Width - j;
                        break;
                    }
                }
            }

            // With ink in columns 30 to 59 of a 2040-wide image, xRight is 1981 and the width is
            // 29.
            return new Rectangle(xLeft, 0, b.Width - xLeft - xRight, b.Height);
        }

        private Rectangle CalcDestinationRect(Bitmap b, Rectangle sourceRect, int position, int pointSize, float xScale, float yScale)
        {   

            return new Rectangle(position, 0, (int)(sourceRect.Width*pointSize*xScale), (int)(sourceRect.Height*pointSize*yScale));
        }


        private void TextDialog_Click(object sender, EventArgs e)
        {
            boxLetters.Select();
        }

        private void TextDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            

        }

        private void boxPlaceButton_Click(object sender, EventArgs e)
        {
            // Sizes are converted from canvas cells to target cells before position is reset.
            // Position 252 at point size 6 is 42 cells, which is 252 pixels at target size 6.
            _result = new Bitmap(position / PointSize * _targetPointSize, _tempImage.Height / PointSize * _targetPointSize);
            position = 0;
            // Redrawn from x 0 at the target size. The button's DialogResult closes the dialog
            // after this handler runs.
            using (Graphics g = Graphics.FromImage(_result)) DrawText(g, boxLetters.Text, _targetPointSize);
        }
    }
}
