/*
 * Lets the user choose a crop region over an image, preview it, and produce a cropped bitmap
 * resized to a chosen height. A CroppingAdorner is attached to boxImage once the page has loaded.
 * Adorner crop changes, window resizes and the transform buttons all lead to RefreshCropImage,
 * which updates the rectangle text and the preview. Dragging on the image moves the adorner.
 * ApplyChanges maps the adorner rectangle from on-screen units to source pixels, crops, scales to
 * ResizeHeightValue keeping the aspect ratio, and exposes the result through Result.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Common.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common.Imaging;
using System.Windows.Input;
using PixelTuner.Properties;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using Brush = System.Windows.Media.Brush;

namespace PixelTuner.Import
{
	public partial class CropPage : UserControl, INotifyPropertyChanged, IPicturePage
	{
		/// <summary>
		/// Adorner currently on screen; AddCropToElement replaces it with a new instance each time
		/// it runs.
		/// </summary>
		private CroppingAdorner _cropAdorner;
		/// <summary>
		/// Element carrying the adorner, kept so RemoveCropFromCur can find the adorner layer it
		/// was added to.
		/// </summary>
		private FrameworkElement _felCur;
		/// <summary>
		/// Holds the rectangle used by the most recent ApplyChanges call.
		/// </summary>
		private Rect _lastCropState = Rect.Empty;

		public CroppingAdorner CropAdorner
		{
			get { return _cropAdorner; }
		}

		public bool ApplySharpening
		{
			get { return Settings.Default.ApplySharpening; }
			set { Settings.Default.ApplySharpening = value; }
		}
		/// <summary>
		/// Captured in PageLoaded after AddCropToElement has already called SetMaskColor, so it
		/// holds the semi-transparent black mask brush.
		/// </summary>
		private Brush _brOriginal;

        private ImageSource _imageToCrop;
		public ImageSource ImageToCrop
		{
			get
			{
				return _imageToCrop;
			}
			private set
			{
				_imageToCrop = value;
				RaisePropertyChanged("ImageToCrop");
			}
		}

        private ImageSource _croppedImage;
        /// <summary>
        /// The backing field is assigned straight from RefreshCropImage, so changes to this
        /// property raise no PropertyChanged.
        /// </summary>
        public ImageSource CroppedImage
		{
			get
			{
				return _croppedImage;
			}
		}

        private System.Drawing.Bitmap _resizedImageGDI;
		public System.Drawing.Bitmap ResizedImageGDI
		{
			get
			{
				return _resizedImageGDI;
			}
			private set
			{
				_resizedImageGDI = value;
				RaisePropertyChanged("ResizedImageGDI");
			}
		}

        private BitmapSource _resizedImage;
        public BitmapSource ResizedImage
		{
			get
			{
				return _resizedImage;
			}
			private set
			{
				_resizedImage = value;
				RaisePropertyChanged("ResizedImage");
			}
		}

        private int _resizeHeightValue;
		public int ResizeHeightValue
		{
			get
			{
				return _resizeHeightValue;
			}
			set
			{
				_resizeHeightValue = value;
				RaisePropertyChanged("ResizeHeightValue");
			}
		}
		
		/// <summary>
		/// Backing fields are set directly so no change events fire before the visual tree exists,
		/// and DataContext is set before InitializeComponent so bindings resolve against this page.
		/// </summary>
		public CropPage(ImageSource src)
		{
			this._imageToCrop = src;
			this._resizeHeightValue = Settings.Default.LineHeight;
			DataContext = this;
			InitializeComponent();
		}

		private void RemoveCropFromCur() 
		{
			var layer = AdornerLayer.GetAdornerLayer(_felCur);
			layer.Remove(_cropAdorner);
		}

		/// <summary>
		/// Default rectangle covers the whole element, e.g. (0, 0, 400, 300) for a 400x300 box; a
		/// non-empty rectangle from the previous adorner is carried over, so rotating keeps the
		/// selection.
		/// </summary>
		private void AddCropToElement(FrameworkElement fel) 
		{
			if (_felCur != null) RemoveCropFromCur();
			var clippingRect = new Rect(fel.ActualWidth * 0, fel.ActualHeight * 0, fel.ActualWidth * 1, fel.ActualHeight * 1);
			if (_cropAdorner != null &&
				_cropAdorner.ClippingRectangle != Rect.Empty)
			{
				clippingRect = _cropAdorner.ClippingRectangle;
			}
			var layer = AdornerLayer.GetAdornerLayer(fel);
			_cropAdorner = new CroppingAdorner(fel, clippingRect);
			layer.Add(_cropAdorner);
			imgCrop.Source = _cropAdorner.BpsCrop();

            _cropAdorner.CropChanged += CropChanged;
            _felCur = fel;
			SetMaskColor(Color.FromArgb(160, 0, 0, 0));
		}

		private void PageLoaded(object sender, RoutedEventArgs e)
		{
			// Runs on Loaded because the adorner rectangle depends on boxImage's ActualWidth and
			// ActualHeight, which are only known after layout.
			AddCropToElement(boxImage);
			_brOriginal = _cropAdorner.Fill;
			RefreshCropImage();
		}

		void RefreshCropImage() 
		{
			if (_cropAdorner != null) 
			{
				var r = _cropAdorner.ClippingRectangle;
				boxClippingRectangleInfo.Text = string.Format("Clipping Rectangle: ({0:N1}, {1:N1}, {2:N1}, {3:N1}); width: {4:N1}, height: {5:N1}", r.Left, r.Top, r.Right, r.Bottom, r.Width, r.Height);
				_croppedImage = imgCrop.Source = _cropAdorner.BpsCrop();
			}
		}
		
		private void CropChanged(object sender, RoutedEventArgs rea) 
		{
			RefreshCropImage();
		}
		
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			RefreshCropImage();
		}

		private void SetMaskColor(Color maskColor)
		{
			if (_cropAdorner != null)
				_cropAdorner.Fill = new SolidColorBrush(maskColor);
		}
		
		private Point _lastMousePosition = new Point(0,0);
		private Boolean _isMouseMoves;
		
		private void boxImage_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			_lastMousePosition = e.GetPosition((IInputElement)sender);
			_isMouseMoves = true;
			// Capture keeps move and up events coming to boxImage even when the pointer leaves it
			// mid-drag.
			Mouse.Capture(boxImage, CaptureMode.Element);

		}

		private void boxImage_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (_isMouseMoves)
			{
				Point currentPosition = e.GetPosition((IInputElement)sender);
				// The delta is measured from the previous event and scaled by a quarter, so a
				// 20-pixel drag to the right moves the adorner by 5 units.
				_cropAdorner.SetPosition((currentPosition.X - _lastMousePosition.X) / 4, (currentPosition.Y - _lastMousePosition.Y) / 4);
				_lastMousePosition = currentPosition;
			}
		}

		private void boxImage_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			_isMouseMoves = false;
			boxImage.ReleaseMouseCapture();
		}

		#region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {            
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


        #region IPicturePage Members
        public BitmapSource Result
        {
            get { return ResizedImage; }
        }

        /// <summary>
        /// Worked example: rectangle Left 50 on a 400-wide boxImage over a 1600-pixel image gives
        /// left = round(50 / 400 * 1600) = 200. A cropped frame of 800x400 has ratio 2, so with
        /// ResizeHeightValue 100 the output is 200x100.
        /// </summary>
        public void ApplyChanges()
        {
        	Rect normalizedRect = _lastCropState = _cropAdorner.ClippingRectangle; 
            // The cast requires ImageToCrop to be a BitmapSource.
            var imageBmp = ImageHelper.BitmapImageToBitmap<BmpBitmapEncoder>((BitmapSource)ImageToCrop);

            int left = (int)Math.Round((normalizedRect.Left / boxImage.ActualWidth) * imageBmp.Width);
            int right = (int)Math.Round(((normalizedRect.Right / boxImage.ActualWidth) * imageBmp.Width));
            int top = (int)Math.Round((normalizedRect.Top / boxImage.ActualHeight) * imageBmp.Height);
            int bottom = (int)Math.Round((normalizedRect.Bottom / boxImage.ActualHeight) * imageBmp.Height);

            var croppedImgFrame = ImageHelper.CropImage(imageBmp, left, top, right, bottom);

            var aRatio = (double)(croppedImgFrame.Width) / (double)(croppedImgFrame.Height);

            ResizedImageGDI = ImageHelper.ResizeImage(croppedImgFrame, (int)Math.Round(ResizeHeightValue * aRatio), ResizeHeightValue);
            // The source copy and the cropped frame are disposed once the resize has produced its
            // own bitmap; ResizedImageGDI stays alive for later use.
            imageBmp.Dispose();
            croppedImgFrame.Dispose();
            ResizedImage = ImageHelper.BitmapImageFromBitmap(ResizedImageGDI);
        }
        #endregion

		/// <summary>
		/// Changes only what boxImage displays, not ImageToCrop, which ApplyChanges crops from.
		/// </summary>
		public void SetSource(BitmapSource bmp) 
		{
			boxImage.Source = bmp;
		}


		#region Transforms

		private void boxFlipVertical_Click(object sender, RoutedEventArgs e)
		{
            // The preview is refreshed later by a background worker rather than immediately.
            ImageToCrop = ImageHelper.Flip((BitmapSource)ImageToCrop, true);
            System.ComponentModel.BackgroundWorker operation = new BackgroundWorker();
            operation.DoWork += backgroundWorker1_DoWork;
            operation.RunWorkerAsync();
		}

		private void boxFlipHorizontal_Click(object sender, RoutedEventArgs e)
		{
            ImageToCrop = ImageHelper.Flip((BitmapSource)ImageToCrop, false);
            System.ComponentModel.BackgroundWorker operation = new BackgroundWorker();
            operation.DoWork += backgroundWorker1_DoWork;
            operation.RunWorkerAsync();
		}

		private void boxRotateLeft_Click(object sender, RoutedEventArgs e)
		{
            ImageToCrop = ImageHelper.Rotate((BitmapImage)ImageToCrop, -90);
			// Re-attaches the adorner to boxImage, keeping the current clipping rectangle.
			AddCropToElement(boxImage);
            System.ComponentModel.BackgroundWorker operation = new BackgroundWorker();
            operation.DoWork += backgroundWorker1_DoWork;
            operation.RunWorkerAsync();
		}

		private void boxRotateRight_Click(object sender, RoutedEventArgs e)
		{
            ImageToCrop = ImageHelper.Rotate((BitmapImage)ImageToCrop, 90);
			AddCropToElement(boxImage);
            System.ComponentModel.BackgroundWorker operation = new BackgroundWorker();
            operation.DoWork += backgroundWorker1_DoWork;
            operation.RunWorkerAsync();
		}

		#endregion

        /// <summary>
        /// Waits 100 ms off the UI thread, then uses Dispatcher.Invoke to run RefreshCropImage on
        /// the thread that owns boxImage and the adorner.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(100);
            boxImage.Dispatcher.Invoke(new Action(() =>
                {
                    RefreshCropImage();
                }));
        }
	}
}
