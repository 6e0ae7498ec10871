/*
 * Provides a pass-through picture page that exposes an incoming bitmap as both its source and its
 * result, with change notifications for XAML bindings. ApplyChanges does nothing, so Result stays
 * whatever bitmap was last supplied.
 */
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace PixelTuner.Import
{
    /// <summary>
    /// Interaktionslogik für TransformPage.xaml
    /// </summary>
    public partial class TransformPage : UserControl,
        System.ComponentModel.INotifyPropertyChanged,
        IPicturePage
    {
        #region PropertyChanged

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion


        #region Bitmap sources

        BitmapSource _sourceImage;

        public BitmapSource SourceImage
        {
            get { return _sourceImage; }
            protected set
            {
                _sourceImage = value;
                this.RaisePropertyChanged("SourceImage");

                // A new source also resets the result to it, discarding any earlier output.
                this.ResultImage = value;
            }
        }

        BitmapSource _resultImage;

        public BitmapSource ResultImage
        {
            get { return _resultImage; }
            protected set
            {
                _resultImage = value;

                this.RaisePropertyChanged("ResultImage");
            }
        }

        #endregion

        public TransformPage()
        {
            // Set before InitializeComponent so bindings in the XAML resolve against this page's
            // properties.
            this.DataContext = this;

            InitializeComponent();
        }


        #region IPicturePage Member

        public BitmapSource Result
        {
            get { return this.ResultImage; }
        }

        public void ApplyChanges()
        {
        }

        public void SetSource(BitmapSource bmp)
        {
            // The chained assignment sets SourceImage, which already sets ResultImage, and then
            // sets ResultImage again, so its change notification is raised twice.
            this.ResultImage = this.SourceImage = bmp;
        }

        #endregion
    }
}
