/*
 * A dialog that asks how many times a timeline item's picture should repeat and turns that answer
 * into a Stretching factor on confirmation. Enter or the OK button sets DialogResult to true and
 * closes the window, and the Closing handler then does the calculation. Escape closes without a
 * result, so nothing is computed. Key presses and numeric-field changes raise change notifications
 * for two bound weight names.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using PixelTuner.ViewModel;
using System.Windows.Input;
using System.Windows;

namespace PixelTuner
{
    /// <summary>
    /// Interaction logic for RepeatItemWindow.xaml
    /// </summary>
    public partial class RepeatItemWindow : Window, INotifyPropertyChanged
    {
        private TimeLineItemViewModel item;
        public int Stretching
        {
            get;
            private set;
        }

        public RepeatItemWindow(TimeLineItemViewModel context)
        {
            this.item = context;

            // -1 marks that no stretching was computed. It stays -1 when the dialog is cancelled
            // or when the computed value is out of range.
            this.Stretching = -1;

            this.InitializeComponent();

            this.DataContext = this;

            this.Closing += new CancelEventHandler(this.RepeatItemWindow_Closing);
        }

        private void RepeatItemWindow_Closing(object sender, CancelEventArgs e)
        {
            if (this.DialogResult == true)
            {
                Duration duration = this.item.EndTime.Value - this.item.StartTime.Value;
                // The largest repeat count is the item's length in milliseconds divided by
                // PixelWidth * 0.1, rounded up. For example, a 200-pixel-wide picture gives 20, a
                // 1000 ms item gives maxDuration 50, and a repeat count of 5 gives Stretching 10.
                double pictureDurationSec = ((BitmapImage)item.ImageSource).PixelWidth * 0.1;
                int maxDuration = (int)(duration.TimeSpan.TotalMilliseconds / pictureDurationSec);
                if  (duration.TimeSpan.TotalMilliseconds % pictureDurationSec > 0)
                    maxDuration ++;
                int count = maxDuration / (int)this.boxRepeatCount.Value;
                // Only a result from 1 to 254 is stored; the division above truncates, so 50 / 7
                // gives 7. Otherwise the message shows maxDuration and max(1, maxDuration / 255)
                // as the bounds, and Stretching stays -1.
                if (count > 0 && count < 255)
                {
                    this.Stretching = count;
                }
                else
                {
                    System.Windows.MessageBox.Show (string.Format ("Value can not be more than {0} and less than {1} for such length of picture.", maxDuration, Math.Max (1, maxDuration / 255)));
                }
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Runs on every key press that reaches the window, before the key is checked, so the
            // weight bindings refresh as the user types.
            this.NotifyBindings();

            switch (e.Key)
            {
                case Key.Escape:
                    e.Handled = true;
                    this.Close();
                    break;
                // Return sets DialogResult before closing so that the Closing handler performs the
                // calculation; Escape leaves it unset.
                case Key.Return:
                    e.Handled = true;
                    this.DialogResult = true;
                    this.Close();
                    break;
            }
        }

        private void NotifyBindings()
        {
            this.RaisePropertyChanged("DurationWeight");
            this.RaisePropertyChanged("StretchingWeight");
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.boxRepeatCount.Focus();
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void numericValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.NotifyBindings();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
