/*
 * Keeps timeline controls sized to their grid, marks a line changed after an item is dragged, and
 * keeps child elements from holding mouse capture on a left press.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace PixelTuner.Styles
{
	/// <summary>
	/// TimeLineLayoutTemplate.xaml のイベントハンドラを持つクラス
	/// </summary>
	public partial class TimeLineLayoutTemplate : ResourceDictionary
	{
		private void grid_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			Grid timelineGrid = (Grid)sender;
			// Width and MinWidth both get the grid width less 26, floored at 0. A 300-wide grid
			// gives 274, and a 20-wide grid gives 0.
			List<Common.Controls.TimeLineControl> timelineList = timelineGrid.Children.OfType<Common.Controls.TimeLineControl>().ToList();
			foreach( Common.Controls.TimeLineControl control in timelineList )
			{
				//アイテムの余白を確保する
				control.Width = control.MinWidth = System.Math.Max( 0, timelineGrid.ActualWidth - 26 );
			}
		}
		private void TimeLine_ItemDragged( object sender, RoutedEventArgs e )
		{
			// A dragged item changed its times: mark its line changed, as the item dialogs do.
			((ViewModel.TimeLineViewModel)((FrameworkElement)sender).DataContext).IsChanged = true;
		}
		#region method

		/// <summary> 子要素へのPreviewMouseLeftButtonDownをキャプチャさせないイベントハンドラです</summary>
		private void ChildPreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			var control = sender as IInputElement;
			if( control != null )
			{
				// Capturing takes the capture from whichever element held it, and releasing at
				// once leaves no element holding it.
				control.CaptureMouse();
				control.ReleaseMouseCapture();
			}
		}
		#endregion //method
	}
}
