/*
 * Lets the user edit one source picture through four groups of adjustments (brightness/contrast,
 * hue/saturation/value, sharpening, grayscale/invert), keeping a history of committed steps and
 * showing previews pixelated by a factor of 4. SetSource loads the picture into the shared
 * ImageProcessor and seeds the history. While a group's controls change, that group's Apply method
 * resets the other groups' controls, reloads the processor from _currentBitmap and reruns its own
 * operations, so a preview is built on the last committed image and not on another preview. A
 * group's Apply button commits the processor output through HistoryNew, which makes it the new
 * _currentBitmap. Choosing a history entry rolls _currentBitmap back to that entry's image.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Common.Imaging;

namespace PixelTuner.Import
{
	/// <summary>
	/// Interaction logic for ColorAdjustPage.xaml
	/// </summary>
    public partial class ColorAdjustPage : UserControl, INotifyPropertyChanged, IPicturePage
    {
        /// <summary>
        /// One processor is shared by every group. Each Apply method reloads it with _currentBitmap
        /// before running operations, and its GetImage output feeds the previews, Result and
        /// history commits.
        /// </summary>
        private Common.Imaging.ImageProcessor _processor = new Common.Imaging.ImageProcessor();
        /// <summary>
        /// _sourceBitmap is the picture as loaded by SetSource and the image of the "Open" history
        /// entry. _currentBitmap is the last committed or history-selected state that every preview
        /// is computed from.
        /// </summary>
        private System.Drawing.Bitmap _sourceBitmap;
        private System.Drawing.Bitmap _currentBitmap;
        private BitmapSource _sourceImage;
        private BitmapSource _resultImage;

        public BitmapSource SourceImage
        {
            get { return _sourceImage; }
            // Setting the source also overwrites ResultImage with the same value, so the result
            // pane starts out showing the new source.
            protected set
            {
                _sourceImage = value;
                RaisePropertyChanged("SourceImage");

                // Reset the result as well
                ResultImage = value;
            }
        }

        public BitmapSource ResultImage
        {
            get { return _resultImage; }
            protected set
            {
                _resultImage = value;
                RaisePropertyChanged("ResultImage");
            }
        }

        /// <summary>
        /// Entries are kept in commit order, with index 0 being the "Open" entry. HistoryNew and
        /// boxHistoryList_SelectionChanged both assume that the history list's indices match this
        /// collection's.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<HistoryEntry> _historyStack = new System.Collections.ObjectModel.ObservableCollection<HistoryEntry>();
        public System.Collections.ObjectModel.ObservableCollection<HistoryEntry> HistoryStack
        {
            get { return _historyStack; }
            set
            {
                _historyStack = value;
                RaisePropertyChanged("HistoryStack");
            }
        }

        // =================================================== INIT
        public ColorAdjustPage()
        {
            // DataContext is set before InitializeComponent so bindings in the XAML resolve
            // against this page's properties as soon as they are created.
            DataContext = this;
            InitializeComponent();
        }
        // =================================================== UI
		protected virtual void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
        /// <summary>
        /// Unlike the previews, this returns the processor's current image at full resolution
        /// without pixelation, including any uncommitted adjustment the processor currently holds.
        /// </summary>
        public BitmapSource Result
        {
            get
            {
                return ImageHelper.BitmapImageFromBitmap(_processor.GetImage());
            }
        }

        /// <summary>
        /// Refreshes ResultImage from the processor's current state, using the same pixelation
        /// factor of 4 as UpdatePreview.
        /// </summary>
        public void ApplyChanges()
        {
            ResultImage = ImageHelper.BitmapImageFromBitmap(ImageHelper.Pixelate(_processor.GetImage(), 4));
        }

        /// <summary>
        /// Converts the WPF picture to a System.Drawing bitmap through a BMP encoder and loads it
        /// into the processor. It then resets all controls and the history, so the new picture
        /// becomes the only "Open" entry.
        /// </summary>
        public void SetSource(BitmapSource bmp)
        {
            // Store source picture as bitmap
            _sourceBitmap = ImageHelper.BitmapImageToBitmap<BmpBitmapEncoder>(bmp);
            _processor.SetImage(_sourceBitmap);

            ResetAll(true, null);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        // =================================================== Private
        private delegate void ResetDelegate();
        /// <summary>
        /// Resets the controls of each adjustment group except the one whose reset method is passed
        /// as excludeResetting. Delegate equality compares target and method, so passing
        /// ResetHsbControls skips exactly that group, and null resets all four. With clearHistory
        /// set, it also restarts the history from _sourceBitmap and shows that image pixelated in
        /// both panes.
        /// </summary>
        private void ResetAll(bool clearHistory, ResetDelegate excludeResetting)
        {
            // Reset all controls
            if (excludeResetting != ResetBrightnessControls) ResetBrightnessControls();
            if (excludeResetting != ResetHsbControls) ResetHsbControls();
            if (excludeResetting != ResetSharpenControls) ResetSharpenControls();
            if (excludeResetting != ResetGrayscaleControls) ResetGrayscaleControls();


            // Clear the stack and set the source image
            if (clearHistory)
            {
                HistoryStack.Clear();
                HistoryStack.Add(new HistoryEntry(_sourceBitmap, "Open"));
                _currentBitmap = _sourceBitmap;
                BitmapImage bmp = ImageHelper.BitmapImageFromBitmap(ImageHelper.Pixelate(_currentBitmap, 4));
                ResultImage = SourceImage = bmp;
            }
        }

        private void UpdatePreview()
        {
            // There is nothing to preview while the processor returns no image.
            if (_processor.GetImage() == null) return;

            ResultImage = ImageHelper.BitmapImageFromBitmap(ImageHelper.Pixelate(_processor.GetImage(), 4));
        }

        /// <summary>
        /// Rebuilds the brightness/contrast preview from _currentBitmap. b is the brightness slider
        /// cast to int, so 12.7 becomes 12, and c is the contrast slider value as is. The method
        /// does nothing until SetSource has set _currentBitmap.
        /// </summary>
        private void ApplyBrightnessContrast(int b, double c)
        {
            if (_currentBitmap != null)
            {
                // Resetting the other groups' controls keeps them in line with the preview,
                // because reloading _currentBitmap below drops whatever those groups had applied.
                ResetAll(false, ResetBrightnessControls);

                _processor.SetImage(_currentBitmap);
                // With the midtones box checked, the two-argument overload is called with 100;
                // otherwise the one-argument overload is used.
                if (boxMidtonesOnly.IsChecked == true) _processor.ApplyBrightness(b, 100);
                else _processor.ApplyBrightness(b);
                _processor.ApplyContrast(c);
            }
        }

        private void boxBrightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ApplyBrightnessContrast((int)boxBrightnessSlider.Value, boxContrastSlider.Value);
            UpdatePreview();
        }

        private void boxContrastSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ApplyBrightnessContrast((int)boxBrightnessSlider.Value, boxContrastSlider.Value);
            UpdatePreview();
        }

        private void boxApplyBC_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nothing is committed while both sliders sit at 0. Otherwise the preview is rebuilt
            // from the current values, committed, and the sliders are zeroed.
            if (!IsBrightnessContrastDefault())
            {
                ApplyBrightnessContrast((int)boxBrightnessSlider.Value, boxContrastSlider.Value);
                HistoryNew("Brightness/Contrast");
                ResetBrightnessControls();
            }
        }

        private void boxCancelBC_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetBrightnessControls();
            // After the sliders are back at 0, running the apply again with those reset values
            // reloads _currentBitmap into the processor before the preview is redrawn.
            ApplyBrightnessContrast((int)boxBrightnessSlider.Value, boxContrastSlider.Value);
            UpdatePreview();
        }

        private void ResetBrightnessControls()
        {
            // The handlers are detached while the values are set, so the resets do not fire
            // ValueChanged and apply the adjustment again. They are attached again afterwards, and
            // every Reset method follows this pattern.
            boxContrastSlider.ValueChanged -= boxContrastSlider_ValueChanged;
            boxBrightnessSlider.ValueChanged -= boxBrightnessSlider_ValueChanged;

            boxBrightnessSlider.Value = 0;
            boxContrastSlider.Value = 0;

            boxContrastSlider.ValueChanged += boxContrastSlider_ValueChanged;
            boxBrightnessSlider.ValueChanged += boxBrightnessSlider_ValueChanged;
        }

        private bool IsBrightnessContrastDefault()
        {
            return (boxBrightnessSlider.Value == 0 && boxContrastSlider.Value == 0);
        }


        // =================================================== Hue, Saturation, Value

        private void ApplyHsb()
        {
            if (_currentBitmap != null)
            {
                ResetAll(false, ResetHsbControls);

                _processor.SetImage(_currentBitmap);
                // Hue is passed as a whole number, while saturation and value are scaled by 1/100,
                // so a saturation slider at 50 becomes 0.5.
                _processor.ApplyHsbCorrection((int)boxColorHue.Value, boxColorSaturation.Value / 100, boxColorValue.Value / 100);
            }
        }

        private void boxColorHue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ApplyHsb();
            UpdatePreview();
        }
        
        private void boxColorSaturation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ApplyHsb();
            UpdatePreview();
        }

        private void boxColorValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ApplyHsb();
            UpdatePreview();
        }

        private void boxApplyColor_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Commits only when at least one of the three sliders is off 0.
            if (!IsHsbDefault())
            {
                ApplyHsb();
                HistoryNew("Hue/Saturation");
                ResetHsbControls();
            }
        }

        private void boxCancelColor_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetHsbControls();
            ApplyHsb();
            UpdatePreview();
        }

        private void ResetHsbControls()
        {
            boxColorHue.ValueChanged -= boxColorHue_ValueChanged;
            boxColorSaturation.ValueChanged -= boxColorSaturation_ValueChanged;
            boxColorValue.ValueChanged -= boxColorValue_ValueChanged;

            boxColorHue.Value = 0;
            boxColorSaturation.Value = 0;
            boxColorValue.Value = 0;

            boxColorValue.ValueChanged += boxColorValue_ValueChanged;
            boxColorSaturation.ValueChanged += boxColorSaturation_ValueChanged;
            boxColorHue.ValueChanged += boxColorHue_ValueChanged;
        }

        private bool IsHsbDefault()
        {
            return (boxColorHue.Value == 0 && boxColorSaturation.Value == 0 && boxColorValue.Value == 0);
        }

        // =================================================== Sharpen
        private void ApplySharpen()
        {
            if (_currentBitmap != null)
            {
                ResetAll(false, ResetSharpenControls);

                _processor.SetImage(_currentBitmap);
                _processor.ApplyUnsharpGaussian((float)boxSharpAmount.Value);
            }
        }
        private void boxApplySharpening_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ApplySharpen();
            UpdatePreview();
        }

        private void boxApplySharpening_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetSharpenControls();
            // Unchecking drops the sharpen preview by reloading _currentBitmap, after the controls
            // have been put back to their defaults, rather than by running another operation.
            _processor.SetImage(_currentBitmap);
            UpdatePreview();
        }

        private void boxSharpAmount_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ApplySharpen();
            UpdatePreview();
        }

        private void boxApplySharpen_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsSharpenDefault())
            {
                ApplySharpen();
                HistoryNew("Sharpen");
                ResetSharpenControls();
            }
        }

        private void boxCancelSharpen_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetSharpenControls();
            _processor.SetImage(_currentBitmap);
            UpdatePreview();
        }

        private void ResetSharpenControls()
        {
            boxApplySharpening.Checked -= boxApplySharpening_Checked;
            boxApplySharpening.Unchecked -= boxApplySharpening_Unchecked;
            boxSharpAmount.ValueChanged -= boxSharpAmount_ValueChanged;

            boxApplySharpening.IsChecked = false;
            // The sharpen defaults are unchecked with amount 1, which is what IsSharpenDefault
            // tests. Apply commits when either of the two differs.
            boxSharpAmount.Value = 1;

            boxSharpAmount.ValueChanged += boxSharpAmount_ValueChanged;
            boxApplySharpening.Unchecked += boxApplySharpening_Unchecked;
            boxApplySharpening.Checked += boxApplySharpening_Checked;
        }

        private bool IsSharpenDefault()
        {
            return (boxSharpAmount.Value == 1 && boxApplySharpening.IsChecked == false);
        }

        // =================================================== Grayscale and Invert
        private void ApplyMonoInvert()
        {
            if (_currentBitmap != null)
            {
                ResetAll(false, ResetGrayscaleControls);

                _processor.SetImage(_currentBitmap);
                
                // When both boxes are checked, invert runs before greyscale, on the _currentBitmap
                // reloaded above.
                if (boxInvert.IsChecked == true) _processor.ApplyInvert();
                if (boxMono.IsChecked == true) _processor.ApplyGreyscale();
            }
        }

        private void boxMono_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ApplyMonoInvert();
            UpdatePreview();
        }

        private void boxInvert_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ApplyMonoInvert();
            UpdatePreview();
        }

        private void boxApplyOther_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsGrayscaleDefault())
            {
                ApplyMonoInvert();
                HistoryNew("Grayscale/Invert");
                ResetGrayscaleControls();
            }
        }

        private void boxCancelOther_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetGrayscaleControls();
            ApplyMonoInvert();
            UpdatePreview();
        }
        
        private bool IsGrayscaleDefault()
        {
            return (boxMono.IsChecked == false && boxInvert.IsChecked == false);
        }

        private void ResetGrayscaleControls()
        {
            boxMono.Checked -= boxMono_Checked;
            // Unchecked is wired to the same handlers as Checked, so toggling either box in either
            // direction runs ApplyMonoInvert again. All four are detached here so that clearing
            // the boxes does not.
            boxMono.Unchecked -= boxMono_Checked;
            boxInvert.Checked -= boxInvert_Checked;
            boxInvert.Unchecked -= boxInvert_Checked;

            boxMono.IsChecked = boxInvert.IsChecked = false;

            boxInvert.Unchecked += boxInvert_Checked;
            boxInvert.Checked += boxInvert_Checked;
            boxMono.Unchecked += boxMono_Checked;
            boxMono.Checked += boxMono_Checked;
        }

        // =================================================== History
        private void HistoryNew(string note)
        {
            // Commits the processor's current output as the new working image that later previews
            // start from.
            _currentBitmap = _processor.GetImage();

            // If we did something, but we are in the middle of
            // history stack, remove the other entries
            while (boxHistoryList.SelectedIndex >= 0 && 
                boxHistoryList.SelectedIndex < HistoryStack.Count - 1)
            {
                // Committing while an earlier entry is selected discards every entry after it.
                // With four entries and entry 1 selected, index 2 is removed twice, leaving two
                // entries before the new one is appended. Nothing is removed when no entry is
                // selected (SelectedIndex -1).
                HistoryStack.RemoveAt(boxHistoryList.SelectedIndex + 1);
            }

            // Add new entry
            HistoryStack.Add(new HistoryEntry(_currentBitmap, note));

            // The new last entry is selected with the handler detached, which keeps
            // boxHistoryList_SelectionChanged from reloading the image that was just committed.
            boxHistoryList.SelectionChanged -= boxHistoryList_SelectionChanged;
            if (boxHistoryList.HasItems)
                boxHistoryList.SelectedIndex = boxHistoryList.Items.Count - 1;
            boxHistoryList.SelectionChanged += boxHistoryList_SelectionChanged;
        }

        /// <summary>
        /// Selecting an entry makes its image the working image and reloads the processor, so later
        /// adjustments and commits continue from that point.
        /// </summary>
        private void boxHistoryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (boxHistoryList.SelectedIndex >= 0)
            {
                _currentBitmap = HistoryStack[boxHistoryList.SelectedIndex].Image;
                _processor.SetImage(_currentBitmap);
                UpdatePreview();
            }
        }

        private void boxSepia_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }

        /// <summary>
        /// Pressing on the result image makes it fully transparent until the button is released or
        /// the pointer leaves it. Both the press and the release move keyboard focus to the zoom
        /// slider.
        /// </summary>
        private void imgageResult_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var item = sender as System.Windows.Controls.Image;
            item.Opacity = 0.0;
            boxZoomSlider.Focus();
        }

        private void imgageResult_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var item = sender as System.Windows.Controls.Image;
            item.Opacity = 1.0;
        }

        private void imgageResult_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var item = sender as System.Windows.Controls.Image;
            item.Opacity = 1.0;
            boxZoomSlider.Focus();
        }

    }
}
