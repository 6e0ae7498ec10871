using System;
using System.Drawing;
using System.Windows.Forms;

namespace PixelTuner.Drawing
{
    /// <summary>
    /// Editor of a ConfigurationItem's image, hosted by PictureEditor. Shows the item's point grid;
    /// the left mouse button paints points in the chosen colour, the right one paints them black,
    /// and the text button places the text made in TextDialog2.
    /// </summary>
    public class DrawControl : UserControl
    {
        /// <summary>
        /// Point size of TextDialog2's own canvas (its default).
        /// </summary>
        private const int TextPointSize = 6;

        private ConfigurationItem _configuration;
        private Color _drawColor = Color.White;
        private Pen _gridPen = new Pen(Color.FromArgb(255, 60, 60, 60));

        /// <summary>
        /// The point painted last; placed text starts in its column.
        /// </summary>
        private Point _lastPoint;

        private FlowLayoutPanel boxButtons;
        private Button boxColorButton;
        private Button boxTextButton;

        public event EventHandler PatternLinesChanged;

        public DrawControl(ConfigurationItem configuration)
        {
            DoubleBuffered = true;

            boxColorButton = new Button { Name = "boxColorButton", Text = "Colour", BackColor = _drawColor };
            boxColorButton.Click += boxColorButton_Click;
            boxTextButton = new Button { Name = "boxTextButton", Text = "Text" };
            boxTextButton.Click += boxTextButton_Click;
            boxButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
            boxButtons.Controls.Add(boxColorButton);
            boxButtons.Controls.Add(boxTextButton);
            Controls.Add(boxButtons);

            Configuration = configuration;
        }

        /// <summary>
        /// Setting an item with another line count raises PatternLinesChanged.
        /// </summary>
        public ConfigurationItem Configuration
        {
            get { return _configuration; }
            set
            {
                int lines = _configuration == null ? -1 : _configuration.PatternLines;
                _configuration = value;
                Size = GetPreferredSize(Size.Empty);
                Invalidate();
                if (value.PatternLines != lines && PatternLinesChanged != null)
                {
                    PatternLinesChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The grid's height plus the buttons below it.
        /// </summary>
        public double ControlHeight
        {
            get { return _configuration.PatternLines * _configuration.PointSize + boxButtons.Height; }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            return new Size(_configuration.PatternLength * _configuration.PointSize, (int)ControlHeight);
        }

        /// <summary>
        /// Releases the grid pen; the item's image stays for the caller to read.
        /// </summary>
        public void CleanUp()
        {
            _gridPen.Dispose();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Image image = _configuration.Image;
            int size = _configuration.PointSize;
            e.Graphics.DrawImageUnscaled(image, 0, 0);
            for (int x = 0; x <= image.Width; x += size)
            {
                e.Graphics.DrawLine(_gridPen, x, 0, x, image.Height);
            }
            for (int y = 0; y <= image.Height; y += size)
            {
                e.Graphics.DrawLine(_gridPen, 0, y, image.Width, y);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            PaintPoint(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            PaintPoint(e);
        }

        private void PaintPoint(MouseEventArgs e)
        {
            int x = e.X / _configuration.PointSize;
            int y = e.Y / _configuration.PointSize;
            if ((e.Button != MouseButtons.Left && e.Button != MouseButtons.Right) || e.X < 0 || e.Y < 0
                || x >= _configuration.PatternLength || y >= _configuration.PatternLines)
            {
                return;
            }
            _lastPoint = new Point(x, y);
            FillPoint(x, y, e.Button == MouseButtons.Left ? _drawColor : Color.Black);
        }

        private void FillPoint(int x, int y, Color color)
        {
            int size = _configuration.PointSize;
            using (Graphics g = Graphics.FromImage(_configuration.Image))
            using (Brush brush = new SolidBrush(color))
            {
                g.FillRectangle(brush, x * size, y * size, size, size);
            }
            Invalidate(new Rectangle(x * size, y * size, size + 1, size + 1));
        }

        private void boxColorButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new ColorDialog { Color = _drawColor })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _drawColor = boxColorButton.BackColor = dialog.Color;
                }
            }
        }

        private void boxTextButton_Click(object sender, EventArgs e)
        {
            using (var font = new Font(FontFamily.GenericSansSerif, 12))
            using (var dialog = new TextDialog2(_configuration, font, TextPointSize, _configuration.PatternLines, _drawColor))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK && dialog.TextImage != null)
                {
                    PlaceText((Bitmap)dialog.TextImage);
                }
            }
        }

        /// <summary>
        /// Each cell of the text image (one per pattern line in height) becomes one point, from the
        /// last painted column on; unlit cells leave the pattern as it is. A cell is read one pixel
        /// in from its corner, as GetScaledImage reads the pattern.
        /// </summary>
        private void PlaceText(Bitmap text)
        {
            int cell = text.Height / _configuration.PatternLines;
            for (int x = 0; x < text.Width / cell && _lastPoint.X + x < _configuration.PatternLength; x++)
            {
                for (int y = 0; y < _configuration.PatternLines; y++)
                {
                    Color color = text.GetPixel(x * cell + 1, y * cell + 1);
                    if (color.A > 125)
                    {
                        FillPoint(_lastPoint.X + x, y, color);
                    }
                }
            }
        }
    }
}
