using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Common.Controls
{
    /// <summary>
    /// A cropping frame over an element: the part outside the frame is covered with Fill, and the
    /// frame is resized by its corner thumbs or moved with SetPosition. Coordinates are in the
    /// adorned element's units; when the element's size changes, the frame is scaled with it.
    /// </summary>
    public class CroppingAdorner : Adorner
    {
        private const double ThumbSize = 8;
        private readonly VisualCollection _visuals;
        private readonly Thumb[] _thumbs = new Thumb[4];
        private Rect _clip;
        private Size _size;
        private Brush _fill = new SolidColorBrush(Color.FromArgb(110, 0, 0, 0));

        public CroppingAdorner(UIElement adornedElement, Rect clippingRectangle)
            : base(adornedElement)
        {
            _clip = clippingRectangle;
            _size = adornedElement.RenderSize;
            _visuals = new VisualCollection(this);
            // Order: top-left, top-right, bottom-left, bottom-right; each thumb moves the edges
            // of its corner.
            for (int i = 0; i < 4; i++)
            {
                bool right = i % 2 == 1, bottom = i >= 2;
                var thumb = new Thumb { Width = ThumbSize, Height = ThumbSize, Cursor = right == bottom ? System.Windows.Input.Cursors.SizeNWSE : System.Windows.Input.Cursors.SizeNESW };
                thumb.DragDelta += (s, e) => Resize(
                    right ? 0 : e.HorizontalChange, bottom ? 0 : e.VerticalChange,
                    right ? e.HorizontalChange : 0, bottom ? e.VerticalChange : 0);
                _thumbs[i] = thumb;
                _visuals.Add(thumb);
            }
        }

        /// <summary>
        /// Raised whenever the frame is moved or resized.
        /// </summary>
        public event RoutedEventHandler CropChanged;

        public Rect ClippingRectangle
        {
            get { return Frame; }
        }

        /// <summary>
        /// The frame in the element's current units, kept inside the element.
        /// </summary>
        private Rect Frame
        {
            get
            {
                Size size = AdornedElement.RenderSize;
                if (size.Width <= 0 || size.Height <= 0) return _clip;
                if (_size != size && _size.Width > 0 && _size.Height > 0)
                {
                    double sx = size.Width / _size.Width, sy = size.Height / _size.Height;
                    _clip = new Rect(_clip.X * sx, _clip.Y * sy, _clip.Width * sx, _clip.Height * sy);
                }
                _size = size;
                Rect inside = Rect.Intersect(_clip, new Rect(size));
                return _clip = inside.IsEmpty ? new Rect(size) : inside;
            }
        }

        /// <summary>
        /// The brush covering the part outside the frame.
        /// </summary>
        public Brush Fill
        {
            get { return _fill; }
            set
            {
                _fill = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Moves the frame by dx, dy, keeping it inside the element.
        /// </summary>
        public void SetPosition(double dx, double dy)
        {
            Size size = AdornedElement.RenderSize;
            Rect frame = Frame;
            double left = Math.Max(0, Math.Min(size.Width - frame.Width, frame.Left + dx));
            double top = Math.Max(0, Math.Min(size.Height - frame.Height, frame.Top + dy));
            SetClip(new Rect(left, top, frame.Width, frame.Height));
        }

        /// <summary>
        /// The framed part of the element as it is rendered, or null while the frame is empty.
        /// </summary>
        public BitmapSource BpsCrop()
        {
            Size size = AdornedElement.RenderSize;
            Rect clip = Frame;
            var frame = new Int32Rect((int)Math.Round(clip.Left), (int)Math.Round(clip.Top), (int)Math.Round(clip.Width), (int)Math.Round(clip.Height));
            frame.Width = Math.Min(frame.Width, (int)size.Width - frame.X);
            frame.Height = Math.Min(frame.Height, (int)size.Height - frame.Y);
            if (frame.Width <= 0 || frame.Height <= 0) return null;

            // Drawn through a brush so the element's offset in its parent does not shift the
            // picture.
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                dc.DrawRectangle(new VisualBrush(AdornedElement), null, new Rect(size));
            }
            var bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return new CroppedBitmap(bitmap, frame);
        }

        /// <summary>
        /// Moves the frame's edges by the given amounts, keeping it inside the element and at
        /// least one thumb wide.
        /// </summary>
        private void Resize(double dLeft, double dTop, double dRight, double dBottom)
        {
            Size size = AdornedElement.RenderSize;
            Rect clip = Frame;
            double left = Math.Max(0, Math.Min(clip.Right - ThumbSize, clip.Left + dLeft));
            double top = Math.Max(0, Math.Min(clip.Bottom - ThumbSize, clip.Top + dTop));
            double right = Math.Min(size.Width, Math.Max(left + ThumbSize, clip.Right + dRight));
            double bottom = Math.Min(size.Height, Math.Max(top + ThumbSize, clip.Bottom + dBottom));
            SetClip(new Rect(left, top, right - left, bottom - top));
        }

        private void SetClip(Rect clip)
        {
            _clip = clip;
            InvalidateArrange();
            InvalidateVisual();
            if (CropChanged != null) CropChanged(this, new RoutedEventArgs());
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect frame = Frame;
            var outside = new CombinedGeometry(GeometryCombineMode.Exclude,
                new RectangleGeometry(new Rect(AdornedElement.RenderSize)), new RectangleGeometry(frame));
            drawingContext.DrawGeometry(_fill, null, outside);
            drawingContext.DrawRectangle(null, new Pen(Brushes.White, 1), frame);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Rect frame = Frame;
            for (int i = 0; i < 4; i++)
            {
                double x = i % 2 == 1 ? frame.Right : frame.Left;
                double y = i >= 2 ? frame.Bottom : frame.Top;
                _thumbs[i].Arrange(new Rect(x - ThumbSize / 2, y - ThumbSize / 2, ThumbSize, ThumbSize));
            }
            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get { return _visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }
    }
}
