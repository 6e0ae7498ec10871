/*
 * Edits one timeline item's start, length, stretching, brightness and laser flag in a modal
 * window. The constructor snapshots the item into public properties and private _initial fields,
 * and Initialize writes them into named number boxes. While editing, the *Changed properties
 * compare the boxes with that snapshot, and the *Weight properties turn any difference into bold
 * text, raised through PropertyChanged on key presses and value changes. Enter or OK goes through
 * the length check in TryClose, and the Closing handler reads the boxes back into Start, End,
 * Duration, Stretching, Brightness and ForAll for the caller.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using PixelTuner.ViewModel;

namespace PixelTuner
{
    /// <summary>
    /// Window for modification of specified TimeLineItem.
    /// </summary>
    public partial class ItemWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set in Closing only when brightness differs from the item's, so a change to the times or
        /// stretching alone leaves it false.
        /// </summary>
        public bool NeedRefresh { get; set; }
        
        public DateTime Start { get; set; }
        private DateTime _initialStart;
        /// <summary>
        /// Only minute, second and millisecond are compared, because those are the only parts the
        /// start boxes expose; the hour is not editable.
        /// </summary>
        public bool StartTimeChanged
        {
            get
            {
                return _initialStart.Minute != boxStartMin.Value
                    || _initialStart.Second != boxStartSec.Value
                    || _initialStart.Millisecond != boxStartMs.Value;
            }
        }
        
        /// <summary>
        /// The length boxes mean different things in each mode, so the reference differs: the
        /// initial duration in duration mode, the initial end time otherwise. Example: start
        /// 1:10.000 and end 1:12.500 show 0/2/500 in duration mode and 1/12/500 in end-time mode.
        /// </summary>
        public bool DurationChanged
        {
            get
            {
                if (UseTimeDuration)
                {
                    return _initialDuration.Minutes != boxLengthMin.Value
                    || _initialDuration.Seconds != boxLengthSec.Value
                    || _initialDuration.Milliseconds != boxLengthMs.Value;
                }
                else
                {
                    return _initialEnd.Minute != boxLengthMin.Value
                    || _initialEnd.Second != boxLengthSec.Value
                    || _initialEnd.Millisecond != boxLengthMs.Value;
                }
            }
        }
        
        public bool LaserOnChanged
        {
            get { return boxLaserOn.IsChecked != _initialLaserOn; }
        }
        
        public bool StretchingChanged
        {
            get { return boxStretching.Value != _initialStretching; }
        }
        
        public bool BrightnessChanged
        {
            get { return boxBrightness.Value != _initialBrightness; }
        }
        
        public bool LaserOn { get; set; }
        private bool _initialLaserOn;
        
        public DateTime End { get; set; }
        private DateTime _initialEnd;
        
        public TimeSpan Duration { get; set; }
        private TimeSpan _initialDuration;
        
        public int Stretching { get; set; }
        
        private int _initialStretching;
        
        public byte Brightness { get; set; }
        
        private byte _initialBrightness;
        
        public bool ForAll { get; set; }

        private bool _useTimeDuration;
        /// <summary>
        /// True reads the length boxes as a span after Start; false reads them as an absolute end
        /// time within Start's hour.
        /// </summary>
        public bool UseTimeDuration
        {
            get { return _useTimeDuration; }
            set
            {
                _useTimeDuration = value;
                RaisePropertyChanged("UseTimeDuration");
                RaisePropertyChanged("DurationChanged");
            }
        }
        
        /// <summary>
        /// Each read recomputes from the boxes, so the bold state only reaches the screen when its
        /// name is raised through PropertyChanged.
        /// </summary>
        public FontWeight StartWeight
        {
            get { return StartTimeChanged ? FontWeights.Bold : FontWeights.Normal; }
        }
        
        public FontWeight DurationWeight
        {
            get { return DurationChanged ? FontWeights.Bold : FontWeights.Normal; }
        }
        
        public FontWeight StretchingWeight
        {
            get { return StretchingChanged ? FontWeights.Bold : FontWeights.Normal; }
        }
        
        public FontWeight BrightnessWeight
        {
            get { return BrightnessChanged ? FontWeights.Bold : FontWeights.Normal; }
        }
        
        public FontWeight LaserOnWeight
        {
            get { return LaserOnChanged ? FontWeights.Bold : FontWeights.Normal; }
        }

        private TimeLineItemViewModel item;
        
        /// <summary>
        /// The _initial snapshot is taken before InitializeComponent, and Initialize must follow
        /// that call because it writes into the named controls the call creates.
        /// </summary>
        public ItemWindow(TimeLineItemViewModel context)
        {
            item = context;
            Start = _initialStart = context.StartTime.Value;
            End = _initialEnd = context.EndTime.Value;
            _initialDuration = _initialEnd - _initialStart;
            Stretching = _initialStretching = context.Stretching;
            Brightness = _initialBrightness = context.Brightness;
            LaserOn = _initialLaserOn = context.LaserOn;
            InitializeComponent();
            Initialize();
            DataContext = this;
            this.Closing += new System.ComponentModel.CancelEventHandler(ItemWindow_Closing);
        }
        
        private void Initialize()
        {
            // The mode comes from saved settings and must be set first, because
            // SetDurationControlValues chooses its layout from it.
            UseTimeDuration = Properties.Settings.Default.TimeSpanMode;
            
            boxStartMin.Value = Start.Minute;
            boxStartSec.Value = Start.Second;
            boxStartMs.Value = Start.Millisecond;
            
            SetDurationControlValues();
            
            boxStretching.Value = Stretching;
            boxBrightness.Value = Brightness;
            NeedRefresh = false;
        }

        /// <summary>
        /// Uses the Start property, not the start boxes, so start edits made in the window do not
        /// change the shown length or end.
        /// </summary>
        private void SetDurationControlValues()
        {
            var duration = End - Start;
            if (UseTimeDuration)
            {
                boxLengthMin.Value = duration.Minutes;
                boxLengthSec.Value = duration.Seconds;
                boxLengthMs.Value = duration.Milliseconds;
            }
            else
            {
                boxLengthMin.Value = End.Minute;
                boxLengthSec.Value = End.Second;
                boxLengthMs.Value = End.Millisecond;
            }
        }
        
        /// <summary>
        /// Inverse of SetDurationControlValues: it derives whichever of End and Duration the mode
        /// does not show. With Start 00:01:10.000, duration boxes 0/2/500 give End 00:01:12.500,
        /// while end boxes 1/5/0 give End 00:01:05.000 and a Duration of -5 s.
        /// </summary>
        private void GetDuraionControlValues()
        {
            if (UseTimeDuration)
            {
                Duration = new TimeSpan(0, 0, (int)boxLengthMin.Value, (int)boxLengthSec.Value, (int)boxLengthMs.Value);
                End = Start + Duration;
            }
            else
            {
                End = new DateTime(Start.Year, Start.Month, Start.Day, Start.Hour,
                    (int)boxLengthMin.Value, (int)boxLengthSec.Value, (int)boxLengthMs.Value);
                Duration = End - Start;
            }
            // Be aware! These values are calculated in this method in different branches:
            // End = boxLenghtMin.Value, etc.
            // Duration = boxLengthMin.Value, etc.        
        }
        
        /// <summary>
        /// Runs on every close, Escape included, so callers should check DialogResult. Start is
        /// rebuilt first, keeping its date and hour, because GetDuraionControlValues derives End or
        /// Duration from it.
        /// </summary>
        private void ItemWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Start = new DateTime(Start.Year, Start.Month, Start.Day, Start.Hour,
                (int)boxStartMin.Value.Value, (int)boxStartSec.Value.Value, (int)boxStartMs.Value.Value);
                
            GetDuraionControlValues();
            
            Stretching = (int)boxStretching.Value.Value;
            Brightness = (byte)boxBrightness.Value.Value;
            ForAll = boxForAll.IsChecked.Value;
            NeedRefresh = (Brightness != item.Brightness);
        }
        
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            NotifyBindings();
            // Escape closes without setting DialogResult, so ShowDialog returns false; Enter must
            // pass the check in TryClose.
            switch (e.Key)
            {
                case Key.Escape:
                    e.Handled = true;
                    this.Close();
                    break;
                case Key.Return:
                    e.Handled = true;
                    this.TryClose();
                    break;
            }
        }

        private void TryClose()
        {
            GetDuraionControlValues();

            // The 100 ms floor also rejects an end at or before the start; the window stays open
            // after the message.
            if (Duration.TotalMilliseconds < 100.0)
            {
                MessageBox.Show("Too short time interval. Should be longer than 100 ms.");
                return;
            }

            this.DialogResult = true;
            this.Close();
        }

        private void NotifyBindings()
        {
            RaisePropertyChanged("StartWeight");
            RaisePropertyChanged("DurationWeight");
            RaisePropertyChanged("StretchingWeight");
            RaisePropertyChanged("BrightnessWeight");
        }
        
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            boxStartMin.Focus();
        }
        
        #region INotifyPropertyChanged Members
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // CompareExchange with null, null never changes the field; it reads one snapshot of
            // the handler, so the null test and the call use the same delegate.
            PropertyChangedEventHandler handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.PropertyChanged, null, null);
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        private void controlValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            NotifyBindings();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            TryClose();
        }

        /// <summary>
        /// NotifyBindings does not raise LaserOnWeight, so both checkbox events raise it
        /// themselves.
        /// </summary>
        private void boxLaserOn_Checked(object sender, RoutedEventArgs e)
        {
            RaisePropertyChanged("LaserOnWeight");
        }

        private void boxLaserOn_Unchecked(object sender, RoutedEventArgs e)
        {
            RaisePropertyChanged("LaserOnWeight");
        }

        /// <summary>
        /// The boxes are read under the old mode before the flip and rewritten under the new one;
        /// flipping first would reinterpret the shown numbers. With Start 1:10.000, duration
        /// 0/2/500 becomes end 1/12/500.
        /// </summary>
        private void boxSwitchTimeMode_Click(object sender, RoutedEventArgs e)
        {
            GetDuraionControlValues();
            UseTimeDuration = !UseTimeDuration;
            SetDurationControlValues();
        }
    }
}
