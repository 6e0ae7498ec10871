/*
 * Asks for a split point as minutes, seconds and milliseconds, starting from zero, and asks
 * whether the split applies to all following items. The boxes are read only when the window
 * closes, into Duration and ForAll, and NeedRefresh flags a non-zero entry. While editing,
 * DurationWeight turns bold once the boxes differ from the zero starting value, refreshed through
 * PropertyChanged on key presses and value changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using PixelTuner.ViewModel;

namespace PixelTuner
{
    /// <summary>
    /// Window for setting the split time and whether affect only this item or all after.
    /// </summary>
    public partial class SplitItemWindow : Window, INotifyPropertyChanged
    {
        public bool NeedRefresh { get; set; }

        public TimeSpan Duration { get; set; }
        /// <summary>
        /// Never assigned, so it stays zero and DurationChanged compares the boxes against 0/0/0.
        /// </summary>
        private TimeSpan _initialDuration;

        public bool DurationChanged
        {
            get { return (_initialDuration.Minutes != boxLengthMin.Value
                    || _initialDuration.Seconds != boxLengthSec.Value
                    || _initialDuration.Milliseconds != boxLengthMs.Value); }
        }

        public bool ForAll { get; set; }
        
        public FontWeight DurationWeight
        {
            get { return DurationChanged ? FontWeights.Bold : FontWeights.Normal; }
        }
        
        private TimeLineItemViewModel item;
        
        public SplitItemWindow(TimeLineItemViewModel context)
        {
            item = context;
            InitializeComponent();
            Initialize();
            DataContext = this;
            this.Closing += new System.ComponentModel.CancelEventHandler(SplitItemWindow_Closing);
        }
        
        private void Initialize()
        {
            // The boxes always open at zero, because default(TimeSpan) has no minutes, seconds or
            // milliseconds.
            TimeSpan duration = default(TimeSpan);
            boxLengthMin.Value = duration.Minutes;
            boxLengthSec.Value = duration.Seconds;
            boxLengthMs.Value = duration.Milliseconds;
            NeedRefresh = false;
        }
        
        /// <summary>
        /// Runs for every close, Escape included, so Duration and ForAll are always refreshed and
        /// callers tell accept from cancel by DialogResult. Example: boxes 0/1/250 give a Duration
        /// of 1.25 s and set NeedRefresh to true.
        /// </summary>
        private void SplitItemWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Duration = new TimeSpan(0, 0, (int)boxLengthMin.Value.Value, (int)boxLengthSec.Value.Value, (int)boxLengthMs.Value.Value);
            ForAll = boxForAll.IsChecked.Value;
            NeedRefresh = (Duration != default(TimeSpan));
        }
        
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            NotifyBindings();
            // Escape closes without setting DialogResult, so ShowDialog returns false; Enter
            // accepts directly, with no minimum length check.
            switch (e.Key)
            {
                case Key.Escape:
                    e.Handled = true;
                    this.Close();
                    break;
                case Key.Return:
                    e.Handled = true;
                    this.DialogResult = true;
                    this.Close();
                    break;
            }
        }
        
        private void NotifyBindings()
        {
            RaisePropertyChanged("DurationWeight");
            RaisePropertyChanged("StretchingWeight");
        }
        
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            boxLengthMin.Focus();
        }
        
        #region INotifyPropertyChanged Members
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Reading the event through CompareExchange with null, null leaves it unchanged and
            // takes a single snapshot, so the null test and the call see the same handler.
            PropertyChangedEventHandler handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.PropertyChanged, null, null);
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        private void numericValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            NotifyBindings();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
