/*
 * Handles input and setup for each document's grid. Key down and key up events keep the Ctrl,
 * Shift and Alt flags, which the wheel and mouse-down handlers then read: Ctrl turns the wheel
 * into horizontal scrolling, Alt turns it into zoom of the active document, and all three flags go
 * into selection. Delete, Ctrl+C and Ctrl+V act on the active document's selected items. When a
 * grid loads, its playback buttons and waveform are tied to that document's sound engine.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using NAudio;
using Common.ViewModel;
using PixelTuner.ViewModel;

namespace PixelTuner.Styles
{
	/// <summary>
	/// FileLayoutTemplate.xaml のイベントハンドラを持つクラス
	/// </summary>
	public partial class FileLayoutTemplate : ResourceDictionary
	{
		#region method

		/// <summary>ホイール操作時のハンドリングをします。</summary>
		private void Grid_PreviewMouseWheel( object sender, MouseWheelEventArgs e )
		{
			Grid grid = (Grid)sender;
			ScrollViewer scrollControl = grid.FindName( "boxScroll" ) as ScrollViewer;

			if( scrollControl != null )
			{
				//Ctrlキーでの横スクロールに変更
				if( ctrlHold && ( e.Delta < 0 ) )	//ホイールキーを下に
				{
					// Subtracting Delta moves right on a downward turn: Delta -120 at offset 300
					// gives 420, and an upward +120 gives 180. Delta 0 matches neither branch, so
					// it falls through unhandled.
					scrollControl.ScrollToHorizontalOffset( scrollControl.HorizontalOffset - e.Delta );
					e.Handled = true;
				}
				if( ctrlHold && ( e.Delta > 0 ) )   //ホイールキーを上に
				{
					scrollControl.ScrollToHorizontalOffset( scrollControl.HorizontalOffset - e.Delta );
					e.Handled = true;
				}
				// Altキーで拡大・縮小
				if( altHold )
				{
					FileViewModel viewModel = RootViewModel.This.ActiveDocument;

					// 拡大する場合はUnitSizeの数値を大きく、
					// 縮小する場合はUnitSizeの数値を小さく
					double scaleRate = FileViewModel.GetScaleRate( e.Delta, viewModel.UnitSize );
					// A step is applied only if the new size stays within
					// MinUnitSize..MaxUnitSize. At UnitSize 10, a rate of 2 and a maximum of 11,
					// the size stays 10, yet the wheel event is still consumed.
					if( ( viewModel.UnitSize + scaleRate ) >= viewModel.MinUnitSize &&
						( viewModel.UnitSize + scaleRate ) <= viewModel.MaxUnitSize )
					{
						viewModel.UnitSize += scaleRate;
					}
					e.Handled = true;
				}
			}
		}

		/// <summary> 選択したトラックを削除、またはキーボードショートカットを登録します。</summary>
		private void Grid_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			// The active document is fetched only when a command key needs it, and at most once
			// per event.
			FileViewModel viewmodel = null;

			if( e.Key == Key.Delete )
			{
				if( viewmodel == null )
				{
					viewmodel = RootViewModel.This.ActiveDocument;
				}
				viewmodel.DeleteSelectedItems();
			}
			if( e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl )
			{
				ctrlHold = true;
				e.Handled = true;
			}
			// While Alt is down, WPF reports the key as System and puts the real key in SystemKey.
			// So Alt is read there, and Shift is checked in both places.
			if( e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt )
			{
				altHold = true;
				e.Handled = true;
			}
			if( e.Key == Key.LeftShift || e.Key == Key.RightShift || e.SystemKey == Key.LeftShift || e.SystemKey == Key.RightShift )
			{
				shiftHold = true;
				e.Handled = true;
			}
			// Ctrl+C and Ctrl+V depend on ctrlHold having been set by an earlier Ctrl key down.
			// The letter key itself is not marked handled.
			if( e.Key == Key.C && ctrlHold )
			{
				if( viewmodel == null )
				{
					viewmodel = RootViewModel.This.ActiveDocument;
				}
				viewmodel.CopySelectedItems();
			}
			if( e.Key == Key.V && ctrlHold )
			{
				if( viewmodel == null )
				{
					viewmodel = RootViewModel.This.ActiveDocument;
				}
				viewmodel.PasteSelectedItems();
			}
		}
		/// <summary>
		/// These flags live on this dictionary instance, so every grid using these handlers shares
		/// them. They change only through the key down and key up handlers.
		/// </summary>
		private bool ctrlHold = false;
		private bool shiftHold = false;
		private bool altHold = false;
		private void Grid_PreviewKeyUp( object sender, KeyEventArgs e )
		{
			if( e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl )
			{
				ctrlHold = false;
				e.Handled = true;
			}
			if( e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt )
			{
				altHold = false;
				e.Handled = true;
			}
			// Releasing Shift clears its flag without marking the event handled.
			if( e.Key == Key.LeftShift || e.Key == Key.RightShift || e.SystemKey == Key.LeftShift || e.SystemKey == Key.RightShift )
			{
				shiftHold = false;
			}
		}

		/// <summary> クリックしたトラックを選択状態にします。</summary>
		private void Grid_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			Grid grid = (Grid)sender;
			// The element under the pointer decides what is selected. A click on anything whose
			// DataContext is not a timeline or a timeline item leaves the selection as it is.
			FrameworkElement control = VisualTreeHelper.HitTest( grid, e.GetPosition( grid ) ).VisualHit as FrameworkElement;
			FileViewModel viewmodel = RootViewModel.This.ActiveDocument;
			if( control != null )
			{
				// キー、マウスの状態にあわせて選択状態を変更する
				if( ( control.DataContext is TimeLineViewModel ||
					control.DataContext is TimeLineItemViewModel )
					)
				{
					viewmodel.SetSelection( control.DataContext, ctrlHold, shiftHold, altHold );
				}
			}
		}
		#endregion //method

		#region Playback
		/// <summary>再生ボタンのスタイルをセットアップします。</summary>
		public void InitializePlayback( Grid gridControl, NAudioEngine soundEngine )
		{
			// Works on the given document's grid; any named part that is not found is skipped.
			if( gridControl != null )
			{
				Button playButton = gridControl.FindName( "boxPlayButton" ) as Button;
				if( playButton != null )
				{
					// Each button's IsEnabled follows the engine property of the matching name
					// through UIHelper.Bind.
					UIHelper.Bind( soundEngine , "CanPlay", playButton, Button.IsEnabledProperty );
				}
				Button pauseButton = gridControl.FindName( "boxPauseButton" ) as Button;
				if( pauseButton != null )
				{
					UIHelper.Bind( soundEngine , "CanPause", pauseButton, Button.IsEnabledProperty );
				}
				Button stopButton = gridControl.FindName( "boxStopButton" ) as Button;
				if( stopButton != null )
				{
					UIHelper.Bind( soundEngine , "CanStop", stopButton, Button.IsEnabledProperty );
				}
				WPFSoundVisualizationLib.WaveformTimeline mp3WaveTimeline = gridControl.FindName( "boxWaveform" ) as WPFSoundVisualizationLib.WaveformTimeline;
				if( mp3WaveTimeline != null )
				{
					mp3WaveTimeline.RegisterSoundPlayer( soundEngine );
				}
			}
		}
		#endregion //Playback

		private void Grid_Loaded( object sender, RoutedEventArgs e )
		{
			// This code-behind is shared by every document's grid, so the delegate handed over
			// keeps the grid of its own document.
			Grid gridControl = (Grid)sender;
			( gridControl.DataContext as FileViewModel ).InitializePlayback = new FileViewModel.InitializePlaybackDelegate( soundEngine => InitializePlayback( gridControl, soundEngine ) );
			// The first setup runs at once with the document's current SoundPlayer, which must be
			// an NAudioEngine for this cast.
			InitializePlayback( gridControl, (NAudioEngine)( gridControl.DataContext as FileViewModel ).SoundPlayer );
		}

		private void boxGrid_RequestBringIntoView( object sender, RequestBringIntoViewEventArgs e )
		{
			// Marking the request handled keeps it from bubbling to enclosing ScrollViewers, so
			// focusing an element inside the grid does not scroll it into view.
			e.Handled = true;
		}

	}
}
