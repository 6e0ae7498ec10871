/*
 * Contract for a page that takes a source bitmap, applies its changes and exposes the resulting
 * bitmap.
 */
using System.Windows.Media.Imaging;

namespace PixelTuner.Import {
    internal interface IPicturePage {
        void ApplyChanges();
        void SetSource( BitmapSource bmp );
        BitmapSource Result { get; }
    }
}
