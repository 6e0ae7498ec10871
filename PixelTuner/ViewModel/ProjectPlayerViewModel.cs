/*
 * Drives a preview of the selected timeline item's image. Setting DisplayModel copies the item's
 * image, stretch step and brightness, and then listens for later changes to the last two. Every
 * image passes through FormatImage, and its width together with Stretching sets TilingX.
 * ModelStretching turns the item's stretch step into Stretching through a table picked by the
 * item's height, so a step change ends in a new TilingX. Dash and Dot are read from the same
 * height.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Imaging;
using Common.Imaging;

namespace PixelTuner.ViewModel
{
	public class ProjectPlayerViewModel : ToolViewModel
	{
		public const string ToolContentId = "ProjectPlayerTool";
		public ProjectPlayerViewModel( string name ) : base( name )
		{
			ContentId = ToolContentId;
			IsVisible = true;
			// This is set on the field directly, so the start value skips the offset that the
			// TilingX setter adds.
			_tilingX = 1;
		}
		private BitmapImage _image = null;
		public BitmapImage Image 
		{
			get { return _image; }
			set
			{
				_image = FormatImage( value );
				// Uses the width of the formatted image, which keeps the source width. With width
				// 100 and Stretching 1, this passes 4, and TilingX becomes 4.272.
				TilingX = 400 / _image.Width * Stretching;
				RaisePropertyChanged( "Image" );
			}
		}

		private TimeLineItemViewModel _displayModel = null;
		public TimeLineItemViewModel DisplayModel
		{
			get { return _displayModel; }
			set
			{
				if( _displayModel != value )
				{
					if( _displayModel != null )
					{
						_displayModel.PropertyChanged -= _displayModel_PropertyChanged;
					}
					_displayModel = value;
					if( value != null )
					{
						// Removing the handler before adding it keeps it attached only once, even
						// if it was already subscribed.
						_displayModel.PropertyChanged -= _displayModel_PropertyChanged;
						_displayModel.PropertyChanged += _displayModel_PropertyChanged;
						// Image has to be set before ModelStretching. That setter skips its work
						// without an image, and its Stretching update divides by the image width.
						Image = (BitmapImage)value.ImageSource;
						ModelStretching = value.Stretching;
						// Brightness 80 gives opacity 0.8.
						Opacity = value.Brightness / 100.0;
					}
					else
					{
						// Without a model, a blank 50 by 50 bitmap is shown, which FormatImage
						// pads to 50 by 76.
						Image = ImageHelper.BitmapImageFromBitmap( new Bitmap( 50, 50 ) );
					}
					// Dash and Dot depend on the model's height, so they are re-read for the new
					// model.
					RaisePropertyChanged( "Dash" );
					RaisePropertyChanged( "Dot" );
				}
			}
		}


		/// <summary>アニメーション設定を取得・設定します。</summary>
		public bool IsAnimate
		{
			get{ return Properties.Settings.Default.IsAnimate; }
			set
			{
				// The value goes straight into the application settings, and no change
				// notification is raised here.
				if( Properties.Settings.Default.IsAnimate != value )
				{
					Properties.Settings.Default.IsAnimate = value;
				}
			}
		}

		/// <summary>選択モデルのプロパティ値変更を反映する</summary>
		private void _displayModel_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
		{
			// Only Stretching and Brightness are mirrored; other item changes leave the preview as
			// it is.
			if( e.PropertyName == "Stretching" )
			{
				ModelStretching = _displayModel.Stretching;
			}
			if( e.PropertyName == "Brightness" )
			{
				Opacity = _displayModel.Brightness / 100.0;
			}
		}

		/// <summary>タイリングにおけるx方向の初期登録用</summary>
		double _tilingX;
		public double TilingX
		{
			//set時にProjectPlayerの画像再計算を行う。
			get { return _tilingX; }
			// Every write adds 0.272, so the getter returns the stored sum, and writing back a
			// value that was read adds the offset again. Image is raised too, so the image binding
			// refreshes.
			set
			{
				//伸ばし縮め値の一定
				_tilingX = value + 0.272;
				RaisePropertyChanged( "TilingX" );
				RaisePropertyChanged( "Image" );
			}
		}
		public double Dash
		{
			get
			{
				// Zero with no model or at heights of 65 and above; 0.010 below 50; 0.005 from 50
				// up to 65.
				double tiling = 0;
				if( _displayModel != null )
				{
					if( _displayModel.ActualHeight < 50 )
					{
						tiling = 0.010;
					}
					else if( _displayModel.ActualHeight < 65 )
					{
						tiling = 0.005;
					}

				}

				return tiling;
			}
			set { }

		}

		public double Dot
		{
			get
			{
				// 0.020 when the model is under 50 high; otherwise 0.010, including when there is
				// no model.
				double tiling = 0.010;
				if( _displayModel != null )
				{
					if( _displayModel.ActualHeight < 50 )
					{
						tiling = 0.020;
					}
				}
				return tiling;
			}
		}

		private int _blackFieldHeight = 40;

		private double _stretching = 1;
		public double Stretching
		{
			get { return _stretching; }
			set
			{
				_stretching = value;
				RaisePropertyChanged( "Stretching" );
				// Every change recomputes TilingX from the image width, so an image must already
				// be set.
				TilingX = 400 / _image.Width * Stretching;
			}
		}
		private double _opacity = 1.0;
		public double Opacity
		{
			get { return _opacity; }
			set
			{
				_opacity = value;
				RaisePropertyChanged( "Opacity" );
			}
		}
		public int ModelStretching
		{
			// Reads 0 when no item is shown.
			get { return _displayModel == null ? 0 : _displayModel.Stretching; }
			set
			{
				// Nothing happens, not even a notification, unless both an item and an image are
				// present.
				if( _displayModel != null && _image != null )
				{
					if( _displayModel.Stretching != value )
					{
						_displayModel.Stretching = value;
					}

					// Heights up to 50, 70, 100 and 200 each pick their own table, and above 200
					// Stretching is left as it was. Height 50 takes the first table here, while
					// Dash and Dot count it in their second band.
					if( _displayModel.ActualHeight <= 50 )
					{
						double tiling50;
						// The key is clamped to 0..50, the steps the tables hold, so a larger step
						// takes the last entry. Example: step 12 at height 60 gives 0.380, and with
						// a 200-wide image TilingX = 400 / 200 * 0.38 + 0.272 = 1.032.
						TilingConverter50.TryGetValue( Math.Max( 0, Math.Min( 50, value ) ), out tiling50 );
						Stretching = tiling50;
					}
					else if( _displayModel.ActualHeight <= 70 )
					{
						double tiling65;
						TilingConverter65.TryGetValue( Math.Max( 0, Math.Min( 50, value ) ), out tiling65 );
						Stretching = tiling65;
					}
					else if( _displayModel.ActualHeight <= 100 )
					{
						double tiling80;
						TilingConverter80.TryGetValue( Math.Max( 0, Math.Min( 50, value ) ), out tiling80 );
						Stretching = tiling80;
					}
					else if( _displayModel.ActualHeight <= 200 )
					{
						double tiling100;
						TilingConverter100.TryGetValue( Math.Max( 0, Math.Min( 50, value ) ), out tiling100 );
						Stretching = tiling100;
					}

					RaisePropertyChanged( "ModelStretching" );
				}
			}
		}

		#region tiling決定プロパティ

		/// <summary>
		/// Steps 0 to 50 map to falling factors in all four tables. Step 0 gives the largest
		/// Stretching and so the largest TilingX.
		/// </summary>
		private Dictionary<int, double> TilingConverter50 = new Dictionary<int, double>()
			{
				{0,	5.8} ,
				{1,	4.2},
				{2,	 3.1},
				{3,	 2.4},
				{4,	 2.16},
				{5,	 1.79},
				{6,	 1.42},
				{7,	 1.19},
				{8,	 0.96},
				{9,	 0.92},
				{10, 0.88},
				{11, 0.82},
				{12, 0.76},
				{13, 0.69},
				{14, 0.62},
				{15, 0.57},
				{16, 0.52},
				{17, 0.47},
				{18, 0.42},
				{19, 0.4},
				{20, 0.38},
				{21, 0.365},
				{22, 0.35},
				{23, 0.335},
				{24, 0.32},
				{25, 0.295},
				{26, 0.27},
				{27, 0.25},
				{28, 0.23},
				{29, 0.215},
				{30, 0.2},
				{31, 0.185},
				{32, 0.17},
				{33, 0.15},
				{34, 0.13},
				{35, 0.12},
				{36, 0.11},
				{37, 0.105},
				{38, 0.1},
				{39, 0.09},
				{40, 0.08},
				{41, 0.0725},
				{42, 0.065},
				{43, 0.0575},
				{44, 0.05},
				{45, 0.0425},
				{46, 0.035},
				{47, 0.0275},
				{48, 0.020},
				{49, 0.0125},
				{50, 0.005}
			};
		/// <summary>
		/// Used for heights above 50 up to 70.
		/// </summary>
		private Dictionary<int, double> TilingConverter65 = new Dictionary<int, double>()
			{
				{0,	3.10},
				{1, 2.76},
				{2, 2.54},
				{3, 2.34 },
				{4, 1.19},
				{5 ,1.005},
				{6, 0.82},
				{7, 0.685},
				{8, 0.58},
				{9, 0.505},
				{10, 0.460},
				{11, 0.420},
				{12, 0.380},
				{13, 0.35},
				{14, 0.320},
				{15, 0.29},
				{16, 0.26},
				{17, 0.24},
				{18, 0.22},
				{19, 0.2},
				{20, 0.185},
				{21, 0.175},
				{22, 0.165},
				{23, 0.155},
				{24, 0.14},
				{25, 0.13},
				{26, 0.12},
				{27, 0.11},
				{28, 0.100},
				{29, 0.095},
				{30, 0.090},
				{31, 0.080},
				{32, 0.070},
				{33, 0.060},
				{34, 0.050},
				{35, 0.045},
				{36, 0.042},
				{37, 0.040},
				{38, 0.035},
				{39, 0.030},
				{40, 0.025},
				{41, 0.024},
				{42, 0.023},
				{43, 0.022},
				{44, 0.020},
				{45, 0.0175},
				{46, 0.015},
				{47, 0.0125},
				{48, 0.01},
				{49, 0.0075},
				{50, 0.005}
			};
		/// <summary>
		/// Used for heights above 70 up to 100.
		/// </summary>
		private Dictionary<int, double> TilingConverter80 = new Dictionary<int, double>()
			{
				{0,	2.44},
				{1,	2.14},
				{2,	1.85},
				{3,	1.64},
				{4,	1.49},
				{5,	1.32},
				{6,	1.15},
				{7,	1.0},
				{8,	0.85},
				{9,	0.735},
				{10, 0.65},
				{11, 0.585},
				{12, 0.52},
				{13, 0.47},
				{14, 0.42},
				{15, 0.385},
				{16, 0.35},
				{17, 0.315},
				{18, 0.285},
				{19, 0.26},
				{20, 0.24},
				{21, 0.225},
				{22, 0.21},
				{23, 0.2},
				{24, 0.19},
				{25, 0.18},
				{26, 0.17},
				{27, 0.16},
				{28, 0.15},
				{29, 0.14},
				{30, 0.13},
				{31, 0.12},
				{32, 0.11},
				{33, 0.105},
				{34, 0.1},
				{35, 0.095},
				{36, 0.09},
				{37, 0.085},
				{38, 0.08},
				{39, 0.075},
				{40, 0.07},
				{41, 0.065},
				{42, 0.06},
				{43, 0.055},
				{44, 0.05},
				{45, 0.045},
				{46, 0.040},
				{47, 0.035},
				{48, 0.030},
				{49, 0.025},
				{50, 0.020}
			};
		/// <summary>
		/// Used for heights above 100 up to 200. It matches TilingConverter80 except at step 2.
		/// </summary>
		private Dictionary<int, double> TilingConverter100 = new Dictionary<int, double>()
			{
				{0,	2.44},
				{1,	2.14},
				{2,	1.75},
				{3,	1.64},
				{4,	1.49},
				{5,	1.32},
				{6,	1.15},
				{7,	1.0},
				{8,	0.85},
				{9,	0.735},
				{10,	0.65},
				{11,	0.585},
				{12,	0.52},
				{13,	0.47},
				{14,	0.42},
				{15,	0.385},
				{16,	0.35},
				{17,	0.315},
				{18,	0.285},
				{19,	0.26},
				{20,	0.24},
				{21,	0.225},
				{22,	0.21},
				{23,	0.2},
				{24,	0.19},
				{25,	0.18},
				{26,	0.17},
				{27,	0.16},
				{28,	0.15},
				{29,	0.14},
				{30,	0.13},
				{31,	0.12},
				{32,	0.11},
				{33,	0.105},
				{34,	0.1},
				{35,	0.095},
				{36,	0.09},
				{37,	0.085},
				{38,	0.08},
				{39,	0.075},
				{40,	0.07},
				{41,	0.065},
				{42,	0.06},
				{43,	0.055},
				{44,	0.05},
				{45,	0.045},
				{46,	0.040},
				{47,	0.035},
				{48,	0.030},
				{49,	0.025},
				{50,	0.020}
			};
		#endregion

		#region metrics
		/// <summary>Imageに幅と高さの情報を付与する</summary>
		private BitmapImage FormatImage( BitmapImage value )
		{
			//①Image上下反転処理
			BitmapSource src = new TransformedBitmap( value, new System.Windows.Media.RotateTransform( 180 ) );
			//②BItmap変換
			Bitmap srcBitmap = ImageHelper.BitmapImageToBitmap<BmpBitmapEncoder>( src );
			//③Graphicsクラスを作成して、その上でimageを描画し、描ける場所を二つの足元に作成
			Bitmap dstBitmap = new Bitmap( srcBitmap.Width, srcBitmap.Height + ( srcBitmap.Height / 2 ) + 1 );
			// The canvas is h + h/2 + 1 high, with integer halving, and the image is drawn h/2
			// down. A 100-high image gives a 151-high canvas, with rows 0 to 49 blank above and
			// row 150 blank below.
			using( var graph = Graphics.FromImage( dstBitmap ) )
			{
				graph.DrawImage( srcBitmap, new Point( 0, srcBitmap.Height / 2 ) );
			}
			// The intermediate bitmap is freed once drawn, because only the canvas is used
			// afterwards.
			srcBitmap.Dispose();
			//④Bitmapから変換
			// The result is a copy, so the canvas is released once it is made.
			using( dstBitmap )
			{
				return ImageHelper.BitmapImageFromBitmap( dstBitmap );
			}
		}

		#endregion
	}
}
