/*
 * A ListView view whose own style and item container style come from resources keyed by its
 * runtime type plus "ImageView" or "ListViewItem".
 */
using System.Windows;
using System.Windows.Controls;


namespace PixelTuner.Controls.ThumbListView
{
    public class ImageView : ViewBase
    {
		protected override object ItemContainerDefaultStyleKey
		{
			get { return new ComponentResourceKey(GetType(), "ListViewItem"); }
		}
        protected override object DefaultStyleKey
		{
			get { return new ComponentResourceKey(GetType(), "ImageView"); }
		}
    }
}
