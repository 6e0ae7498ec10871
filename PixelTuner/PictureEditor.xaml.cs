/*
 * Hosts a Windows Forms DrawControl inside a WPF window and exposes its size as bindable
 * properties. The control is built in the constructor from the given configuration, placed in the
 * host when the window loads, and cleaned up and disposed when the window closes. Its resize and
 * pattern-line events, plus the window's own size changes, raise PropertyChanged for CanvasWidth,
 * CanvasHeight and ContentHeight so bindings re-read them.
 */
using PixelTuner.Drawing;
using System;
using System.Windows;
using System.ComponentModel;

namespace PixelTuner
{
	/// <summary>
	/// Interaction logic for PictureEditor.xaml
	/// </summary>
	public partial class PictureEditor : Window, INotifyPropertyChanged
	{
		private DrawControl _drawControl;
		public PictureEditor(ConfigurationItem config)
		{
			// Created before InitializeComponent, so the control exists before the window's markup
			// is loaded.
			_drawControl = new DrawControl(config);
			InitializeComponent();

			this.SizeChanged += new SizeChangedEventHandler(PictureEditor_SizeChanged);
			this.Loaded += new RoutedEventHandler(PictureEditor_Loaded);
		}

		void PictureEditor_Loaded(object sender, RoutedEventArgs e)
		{
			windowsFormsHost.Child = DrawControl;
			DrawControl.PatternLinesChanged += new EventHandler(DrawControl_PatternLinesChanged);
			DrawControl.Resize += new EventHandler(DrawControl_Resize);
			Closing += new System.ComponentModel.CancelEventHandler(PictureEditor_Closing);
		}

		void PictureEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (DrawControl != null)
			{
				DrawControl.CleanUp();
				DrawControl.Dispose();
			}
		}

		void DrawControl_Resize(object sender, EventArgs e)
		{
			RaisePropertyChanged("CanvasWidth");
		}

		void DrawControl_PatternLinesChanged(object sender, EventArgs e)
		{
			RaisePropertyChanged("CanvasHeight");
		}

		private DrawControl DrawControl
		{
			get
			{
				if (_drawControl == null)
				{
					_drawControl = new DrawControl(Config);
				}

				return _drawControl;
			}
		}

		public ConfigurationItem Config { 
			get 
			{
				if (_drawControl != null)
				{
					return _drawControl.Configuration;
				}
				else
				{
					return null;
				}
			} 
			set 
			{
				if (_drawControl != null)
				{
					_drawControl.Configuration = value;
				}
			}
		}

		void PictureEditor_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			RaisePropertyChanged("ContentHeight");
		}

		public double CanvasHeight
		{
			get
			{
				// Reads the field directly rather than the DrawControl property, so reading it
				// never creates a control.
				return _drawControl.ControlHeight;
			}
		}

		public double ContentHeight
		{
			get
			{
				// Subtracts a fixed 40 from the window height; for example, a window 600 high
				// gives 560.
				return Height - 40;
			}
		}

		public double CanvasWidth
		{
			get
			{
				if (DrawControl == null)
				{
					return Width;
				}
				else
				{
					return DrawControl.Width;
				}
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Does nothing when no handler is subscribed.
		/// </summary>
		protected virtual void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
