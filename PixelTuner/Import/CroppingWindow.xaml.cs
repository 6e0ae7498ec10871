/*
 * Lets the user pick a crop area on an image with an adorner and returns that area at source
 * resolution, scaled to a fixed height. Window_Loaded attaches a CroppingAdorner to boxImage
 * covering the whole element. Crop changes and window resizes then refresh the imgCrop preview and
 * the coordinate text. Dragging on the image shifts the crop area. OK maps the adorner rectangle
 * from display units to source pixels, crops and resizes the file, and exposes the result through
 * ResizedImageGDI.
 */
namespace PixelTuner.Import
{
    #region

    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    using Common.Controls;
    using Common.Imaging;

    using Point = System.Windows.Point;

    #endregion

    /// <summary>
    /// Interaktionslogik für CroppingWindow.xaml
    /// </summary>
    public partial class CroppingWindow : Window
    {
        /// <summary>
        /// Adorner currently attached to _felCur; every crop rectangle read in this window comes
        /// from it.
        /// </summary>
        private CroppingAdorner _cropAdorner;

        /// <summary>
        /// Element that currently carries _cropAdorner; RemoveCropFromCur needs it to find the
        /// adorner layer to detach from.
        /// </summary>
        private FrameworkElement _felCur;

        /// <summary>
        /// Holds the adorner's fill as it is after Window_Loaded, which is already the translucent
        /// mask set in AddCropToElement.
        /// </summary>
        private Brush _brOriginal;

        private readonly Uri _imageToCrop;

        private ImageSource _croppedImage;

        private System.Drawing.Image _resizedImageGDI;

        private int _resizeHeightValue;

        /// <summary>
        /// True only between a mouse down and mouse up on boxImage, so plain mouse moves do not
        /// shift the crop area.
        /// </summary>
        private bool _isMouseMoves;

        public CroppingAdorner CropAdorner
        {
            get
            {
                return this._cropAdorner;
            }
        }

        /// <summary>
        /// Reads and writes the application's persisted settings directly rather than a field of
        /// this window.
        /// </summary>
        public bool ApplySharpening
        {
            get
            {
                return Properties.Settings.Default.ApplySharpening;
            }

            set
            {
                Properties.Settings.Default.ApplySharpening = value;
            }
        }

        public Uri ImageToCrop
        {
            get
            {
                return this._imageToCrop;
            }
        }

        public ImageSource CroppedImage
        {
            get
            {
                return this._croppedImage;
            }
        }

        public System.Drawing.Image ResizedImageGDI
        {
            get
            {
                return this._resizedImageGDI;
            }
        }

        /// <summary>
        /// Target height in pixels for the output image; the width follows from the crop's aspect
        /// ratio in boxOK_Click.
        /// </summary>
        public int ResizeHeightValue
        {
            get
            {
                return this._resizeHeightValue;
            }

            set
            {
                this._resizeHeightValue = value;
            }
        }

        #region Private

        private Point _lastMousePosition = new Point(0, 0);

        #endregion

        public CroppingWindow(Uri imageToCropURI)
        {
            this._imageToCrop = imageToCropURI;

            // The last used line height from settings is the starting resize height.
            this._resizeHeightValue = Properties.Settings.Default.LineHeight;

            // Set before InitializeComponent so XAML bindings resolve against this window's
            // properties as soon as they are created.
            this.DataContext = this;

            this.InitializeComponent();
        }

        private void RemoveCropFromCur()
        {
            var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(this._felCur);

            // Remove an adorner from the adorner layer.
            layer.Remove(this._cropAdorner);
        }

        private void AddCropToElement(FrameworkElement fel)
        {
            if (this._felCur != null)
            {
                // Hier wird das alte Element genommen und der Rahmen entfernt
                this.RemoveCropFromCur();
            }

            // Definition des neusten images
            var crop = new Rect(fel.ActualWidth * 0, fel.ActualHeight * 0, fel.ActualWidth * 1, fel.ActualHeight * 1);

            // Holt den aktuellen Layer
            var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(fel);

            // Holt den Rahmen für das Bild
            this._cropAdorner = new CroppingAdorner(fel, crop);
            layer.Add(this._cropAdorner);

            this.imgCrop.Source = this._cropAdorner.BpsCrop();

            // CropChanged refreshes the preview and info text whenever the user resizes the crop
            // through the adorner.
            this._cropAdorner.CropChanged += this.CropChanged;

            // Stellt diese layer als Aktuell dar
            this._felCur = fel;

            // Alpha 160 of 255 gives a semi-transparent black mask over the area outside the crop.
            this.SetMaskColor(Color.FromArgb(160, 0, 0, 0));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Called on Loaded because the crop rectangle uses ActualWidth and ActualHeight, which
            // are only set once layout has run.
            this.AddCropToElement(this.boxImage);

            this._brOriginal = this._cropAdorner.Fill;

            // Aktualisiert die Maße des Rahmens
            this.RefreshCropImage();
        }

        private void RefreshCropImage()
        {
            // SizeChanged can call this before Window_Loaded has created the adorner, so nothing
            // happens until one exists.
            if (this._cropAdorner != null)
            {
                var rect = this._cropAdorner.ClippingRectangle;

                this.boxClippingRectangleInfo.Text =
                    string.Format(
                        "Clipping Rectangle: ({0:N1}, {1:N1}, {2:N1}, {3:N1}); width: {4:N1}, height: {5:N1}",
                        rect.Left,
                        rect.Top,
                        rect.Right,
                        rect.Bottom,
                        rect.Width,
                        rect.Height);

                // Keeps _croppedImage and the on-screen preview in step with the adorner's current
                // crop.
                this.imgCrop.Source = this._croppedImage = this._cropAdorner.BpsCrop();
            }
        }

        private void CropChanged(object sender, RoutedEventArgs rea)
        {
            this.RefreshCropImage();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.RefreshCropImage();
        }

        private void SetMaskColor(Color maskColor)
        {
            if (this._cropAdorner != null)
            {
                this._cropAdorner.Fill = new SolidColorBrush(maskColor);
            }
        }

        /// <summary>
        /// Position of the mouse is saved when the mouse is down on the image(canvas)
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void boxImage_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // mouse button is pressed on the image(canvas) -> remember the mouse position.
            this._lastMousePosition = e.GetPosition(sender as IInputElement);
            this._isMouseMoves = true;
            // Capturing the mouse keeps move and up events coming to boxImage when the pointer
            // leaves it, so the drag always ends on mouse up.
            Mouse.Capture(this.boxImage, CaptureMode.Element);
        }

        /// <summary>
        /// If the mouse is down, position of the mouse is calcurated and difference of the mouse position is gained
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void boxImage_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this._isMouseMoves)
            {
                var mousePos = e.GetPosition(sender as IInputElement);

                // Moves the crop area by a quarter of the mouse movement.
                this._cropAdorner.SetPosition((mousePos.X - this._lastMousePosition.X) / 4, (mousePos.Y - this._lastMousePosition.Y) / 4);
                // Storing the new position makes each move a delta from the last event rather than
                // from the mouse-down point.
                this._lastMousePosition = mousePos;
            }
        }

        /// <summary>
        /// Stops moving the crop area and releases the mouse capture.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void boxImage_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this._isMouseMoves = false;
            this.boxImage.ReleaseMouseCapture();
        }

        private void boxOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;

            var rect = this._cropAdorner.ClippingRectangle;

            var originalImage = System.Drawing.Image.FromFile(this._imageToCrop.LocalPath);

            // Scales display coordinates to source pixels: a left edge at 100 on a 400-wide
            // display over a 1600-wide file gives 100 / 400 * 1600 = 400.
            var left = (int)System.Math.Round(rect.Left / this.boxImage.ActualWidth * originalImage.Width);
            var right = (int)System.Math.Round(rect.Right / this.boxImage.ActualWidth * originalImage.Width);
            var top = (int)System.Math.Round(rect.Top / this.boxImage.ActualHeight * originalImage.Height);
            var bottom = (int)System.Math.Round(rect.Bottom / this.boxImage.ActualHeight * originalImage.Height);

            System.Drawing.Bitmap croppedImage = ImageHelper.CropImage(originalImage, left, top, right, bottom);

            // Aspect ratio of the crop: 300 by 150 pixels gives 2.
            double ratio = (double)croppedImage.Width / croppedImage.Height;

            // Height is fixed to ResizeHeightValue and width follows the ratio: with ratio 2 and
            // height 40, the result is 80 by 40.
            this._resizedImageGDI = ImageHelper.ResizeImage(croppedImage, (int)System.Math.Round(this.ResizeHeightValue * ratio), this.ResizeHeightValue);
            // Both intermediate images are disposed after the resize; only the resized image stays
            // alive for the caller.
            originalImage.Dispose();
            croppedImage.Dispose();

            this.Close();
        }

        private void boxCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
