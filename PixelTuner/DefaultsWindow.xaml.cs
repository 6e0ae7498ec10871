/*
 * Edits the application's default settings in a dialog that binds to itself. Each backing field is
 * seeded from the stored settings when the window is created. Bound properties raise change
 * notifications so that dependent texts and visibilities refresh. The OK handler copies every
 * value back, saves, and notifies the root view model. Cancel just closes, so nothing is persisted
 * unless OK is pressed. A separate command pushes the menu fade, idle shutdown and double-click
 * options to a device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Communication.Pixelate;
using Communication.Service;
using PixelTuner.ViewModel;

namespace PixelTuner {
    /// <summary>
    ///     Interaction logic for DefaultsWindow.xaml
    /// </summary>
    public partial class DefaultsWindow : Window, INotifyPropertyChanged {
        public DefaultsWindow() {
            // The window is its own data context, so bindings declared in the markup resolve
            // against the properties below.
            DataContext = this;

            InitializeComponent();

            // Field initializers have already loaded these values from settings; the notifications
            // re-announce them to bindings created by InitializeComponent.
            RaisePropertyChanged("Stretching");
            RaisePropertyChanged("DefaultDuration");

            var val = ColorDepth.Medium;
            // The stored color depth is parsed by name. If parsing throws, for example on an
            // unknown name, the exception is swallowed and Compression keeps its Medium initial
            // value.
            try {
                val = (ColorDepth) Enum.Parse(typeof (ColorDepth), Properties.Settings.Default.ColorDepth);
                // Stored as the enum's integer so that OKButton_Click can cast it back to
                // ColorDepth.
                Compression = (int) val;

                RaisePropertyChanged("ColorDepthInt");
            }
            catch {
            }
        }

        private int _stretching = Properties.Settings.Default.DefaultStretching;

        public int Stretching {
            get { return _stretching; }
            set {
                _stretching = value;
                RaisePropertyChanged("Stretching");
            }
        }

        private float _defaultDuration = (float) Properties.Settings.Default.DefaultDuration;

        public float DefaultDuration {
            get { return _defaultDuration; }
            set {
                _defaultDuration = value;
                RaisePropertyChanged("DefaultDuration");
            }
        }

        private bool _useTimeSpan = Properties.Settings.Default.TimeSpanMode;

        /// <summary>
        /// UseTimeSpan, CollapseGaps and ExitMenuOnDoubleClick raise no notification, so bound
        /// controls only reflect changes made through their own binding.
        /// </summary>
        public bool UseTimeSpan {
            get { return _useTimeSpan; }
            set { _useTimeSpan = value; }
        }

        private bool _collapseGaps = Properties.Settings.Default.CollapseGaps;

        public bool CollapseGaps {
            get { return _collapseGaps; }
            set { _collapseGaps = value; }
        }

        private bool _exitMenuOnDoubleClick = Properties.Settings.Default.ExitMenuOnDoubleClick;

        public bool ExitMenuOnDoubleClick {
            get { return _exitMenuOnDoubleClick; }
            set { _exitMenuOnDoubleClick = value; }
        }

        private byte _fadeDownMenuAfter = Properties.Settings.Default.FadeDownMenuAfter;

        /// <summary>
        /// A value of 0 means the menu never fades down. Setting it re-raises the two visibilities
        /// and the text derived from it.
        /// </summary>
        public byte FadeDownMenuAfter {
            get { return _fadeDownMenuAfter; }
            set {
                _fadeDownMenuAfter = value;

                RaisePropertyChanged("DontFadeDownVisibility");
                RaisePropertyChanged("FadeDownVisibility");
                RaisePropertyChanged("FadeDownText");
            }
        }

        /// <summary>
        /// Exactly one of this and FadeDownVisibility is Visible at a time; this one is Visible
        /// when the delay is 0.
        /// </summary>
        public Visibility DontFadeDownVisibility {
            get {
                if (_fadeDownMenuAfter == 0)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility FadeDownVisibility {
            get {
                if (_fadeDownMenuAfter != 0)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public string FadeDownText {
            // Looks up a localized format string by key and inserts the delay, so a delay of 5
            // fills its first placeholder with 5.
            get { return string.Format((string) Application.Current.TryFindResource("Menu_Settings_Defaults_TurnOffAfter"), _fadeDownMenuAfter); }
        }

        private int _compression = (int)ColorDepth.Medium;

        public int Compression {
            get { return _compression; }
            set {
                _compression = value;
                RaisePropertyChanged("Compression");
                RaisePropertyChanged("CompressionText");
            }
        }

        public string CompressionText {
            get {
                var retVal = "";
                // Maps 0, 1 and 2 to the high, medium and no-compression texts; any other value
                // yields an empty string.
                switch (Compression)
                {
                    case 0:
                        retVal = (string) Application.Current.TryFindResource("Menu_Settings_Defaults_CompressionHigh");
                        break;
                    case 1:
                        retVal = (string) Application.Current.TryFindResource("Menu_Settings_Defaults_CompressionMedium");
                        break;
                    case 2:
                        retVal = (string) Application.Current.TryFindResource("Menu_Settings_Defaults_CompressionNone");
                        break;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Writes every edited value into the user settings and persists them with Save. It then
        /// notifies the root view model before closing, so listeners read the saved values.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e) {
            Properties.Settings.Default.FadeDownMenuAfter = FadeDownMenuAfter;
            Properties.Settings.Default.DefaultDuration = DefaultDuration;
            Properties.Settings.Default.DefaultStretching = Stretching;
            Properties.Settings.Default.TimeSpanMode = UseTimeSpan;
            // Stored by enum name, which mirrors the Enum.Parse used in the constructor.
            Properties.Settings.Default.ColorDepth = ((ColorDepth)Compression).ToString();

            Properties.Settings.Default.ExitMenuOnDoubleClick = ExitMenuOnDoubleClick;
            Properties.Settings.Default.CollapseGaps = CollapseGaps;
            Properties.Settings.Default.Save();

            RootViewModel.NotifySettingsChanged();

            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }


        #region Implementation of INotifyPropertyChanged

        /// <summary>
        /// Raises the event only when a handler is attached; with no subscribers it does nothing.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region WriteSettings

        private RelayCommand _writeSettingsCommand;

        /// <summary>
        /// Created lazily on first access and cached, so every binding receives the same command
        /// instance.
        /// </summary>
        public ICommand WriteSettingsCommand {
            get {
                return _writeSettingsCommand ?? (_writeSettingsCommand = new RelayCommand(
                                                                             p => OnWriteSettings(p),
                                                                             p => CanWriteSettings(p)));
            }
        }

        /// <summary>
        /// The command is always enabled.
        /// </summary>
        private bool CanWriteSettings(object parameter) {
            return true;
        }

        /// <summary>
        /// Sends three id/value pairs as ushorts. The fade delay and double-click flag (as 1 or 0)
        /// come from the dialog's current, possibly unsaved values. The idle shutdown comes from
        /// stored settings.
        /// </summary>
        private void OnWriteSettings(object parameter) {
            DeviceHelper.WriteSettings(new List<DeviceFeature>
                                           {
                                               new DeviceFeature((ushort)DefaultFeature.FadeDownMenu, (ushort)FadeDownMenuAfter),
                                               new DeviceFeature((ushort)DefaultFeature.ShutdownAfterNonAction, (ushort)Properties.Settings.Default.ShutdownAfterIdle),
                                               new DeviceFeature((ushort)DefaultFeature.ExitMenuOnDoubleClick, (ushort)(ExitMenuOnDoubleClick?1:0))
                                           });
        }

        #endregion
    }
}
