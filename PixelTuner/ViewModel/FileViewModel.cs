/*
 * Holds one open project document: an ordered set of time lines, each a list of timed image items,
 * plus a list of connected pixel devices and an NAudio engine for an audio track. Any change to
 * the line collection or to a line's items passes through the two CollectionChanged handlers into
 * FileChanged. FileChanged sets IsDirty, which adds the "*" to FileName. When the engine's
 * ChannelPosition changes, UpdatePreview shows the item of the selected line at that moment in the
 * root player. Selection lives in both the IsSelected flags and _selectedItems, and copy, paste
 * and delete act on it. CreateProjectFile turns the lines into a PixelProjectFile and a matching
 * descriptor list, which feed the size estimate and the binary output.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using Common.Collections;
using Common.Controls;
using Communication.Pixelate;
using Communication.Service;
using Microsoft.Win32;
using NAudio;
using PixelTuner.Properties;
using WPFSoundVisualizationLib;

namespace PixelTuner.ViewModel
{
    /// <summary>
    /// Members marked XmlAttribute or XmlElement are what gets saved, while XmlIgnore members are
    /// rebuilt at runtime; a serializer for this type also needs the types listed in ExtraTypes.
    /// </summary>
    public class FileViewModel : PaneViewModel
    {
        /// <summary>
        /// A new, unsaved document gets a fresh temp file path from Path.GetTempFileName, which
        /// also creates that file, so the FilePath setter finds it and sets ContentId.
        /// </summary>
        public FileViewModel()
            : this(Path.GetTempFileName())
        {
            // Set after the chained constructor has run, so a brand new document starts dirty and
            // can be saved at once.
            IsDirty = true;
        }

        public FileViewModel(string filePath)
        {
            FilePath = filePath;

            Title = FileName;

            // Hooked before any line is added, so every line added later gets its parent,
            // background and item subscription from the handler.
            _timeLines.CollectionChanged += _timeLines_CollectionChanged;

            // Must exist before the replay of known devices below, because
            // DeviceHelper_DeviceFound adds to it.
            Devices = new SafeObservable<PixelDeviceViewModel>();

            // Every structural change to lines or items raises FileChanged, so this one handler is
            // what marks the document as modified.
            FileChanged += delegate { IsDirty = true; };

            // Devices found before this document was opened are replayed through the same handler,
            // and only then are live events subscribed, so each device is added once.
            DeviceHelper.Devices.ForEach(d => DeviceHelper_DeviceFound(new DeviceEventArgs(d)));

            DeviceHelper.DeviceFound += DeviceHelper_DeviceFound;
            DeviceHelper.DeviceLost += DeviceHelper_DeviceLost;
            var soundEngine = new NAudioEngine();

            // InitializePlayback is still null in the constructor; the file view calls it with
            // this engine when it loads.
            if (InitializePlayback != null)
            {
                InitializePlayback(soundEngine);
            }

            // Only ChannelPosition changes are acted on; see NAudioEngine_PropertyChanged.
            soundEngine.PropertyChanged += NAudioEngine_PropertyChanged;
            // The command handlers below cast SoundPlayer back to NAudioEngine, so they rely on
            // this concrete engine being assigned here.
            SoundPlayer = soundEngine;
        }

        /// <summary>
        /// Only PixelDevice instances get a view model; other device types are skipped, but the
        /// memory list height is still refreshed because it counts all devices in DeviceHelper.
        /// </summary>
        internal void DeviceHelper_DeviceFound(DeviceEventArgs e)
        {
            var device = e.Device as PixelDevice;
            if (device != null)
                Devices.Add(new PixelDeviceViewModel(device));
            RaisePropertyChanged("MemoryListHeight");
        }

        /// <summary>
        /// Finds the first view model wrapping the lost device, by reference equality, and removes
        /// it; collecting it into a list first keeps the indexed loop from running over a
        /// collection that is changing.
        /// </summary>
        internal void DeviceHelper_DeviceLost(DeviceEventArgs e)
        {
            RaisePropertyChanged("MemoryListHeight");
            var temp = new List<PixelDeviceViewModel>();
            for (int i = 0; i < Devices.Count; i++)
            {
                if (Devices[i].Device == e.Device)
                {
                    temp.Add(Devices[i]);
                    break;
                }
            }
            temp.ForEach(item => Devices.Remove(item));
        }

        /// <summary>
        /// Runs on every change to the line collection, whether add, remove or replace. It clears
        /// the whole selection, then on an Add selects the last added line, so AddLine and paste
        /// leave the new line selected.
        /// </summary>
        void _timeLines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ClearSelection();
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                ((TimeLineViewModel)e.NewItems[e.NewItems.Count - 1]).IsSelected = true;
            }

            // Rows alternate by index, with even rows light and odd rows dark. Backgrounds are
            // reassigned on every change, so removing a line in the middle recolours all the lines
            // after it.
            for (int i = 0; i < _timeLines.Count; i++)
            {
                if (i % 2 == 0)
                {
                    _timeLines[i].Background = _lightLineColor;
                }
                else
                {
                    _timeLines[i].Background = _darkLineColor;
                }
                _timeLines[i].Parent = this;
                // Unsubscribing before subscribing keeps each line's items at exactly one handler,
                // even though this loop runs over all lines on every change.
                _timeLines[i].Items.CollectionChanged -= TimeLineItems_CollectionChanged;
                _timeLines[i].Items.CollectionChanged += TimeLineItems_CollectionChanged;
            }
            OnFileChanged(sender, e);
        }

        /// <summary>
        /// Item changes both mark the file dirty and may flip LineHeightChangingAvailable, which
        /// depends on whether any line has items.
        /// </summary>
        void TimeLineItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("LineHeightChangingAvailable");
            OnFileChanged(sender, e);
        }

        /// <summary>
        /// The offset is measured from the selected line's Start. For example, a line starting at 2
        /// s with playback at 1.5 s looks up the item at 3.5 s. When no line is selected, nothing
        /// changes.
        /// </summary>
        internal void UpdatePreview(TimeSpan timeSpan)
        {
            var timeLine = SelectedTimeline;
            if (timeLine != null)
            {
                var currentTime = timeLine.Start.Value.Add(timeSpan);
                RootViewModel.This.ProjectPlayerModel.DisplayModel = timeLine.FindItemByTime(currentTime);
            }
        }

        [XmlIgnore]
        public SafeObservable<PixelDeviceViewModel> Devices { get; private set; }

        /// <summary>
        /// Each line is saved as a repeated "Line" element.
        /// </summary>
        [XmlElement(ElementName="Line")]
        public ObservableCollection<TimeLineViewModel> TimeLines
        {
            get
            {
                if (_timeLines == null)
                {
                    _timeLines = new ObservableCollection<TimeLineViewModel>(_timeLines);
                }
                return _timeLines;
            }
            set
            {
                _timeLines = value;
            }
        }

        /// <summary>
        /// With no path, the title comes from the "Doc_Hdr_Default" resource in the first merged
        /// dictionary plus " *" when dirty; with a path, it is the bare file name plus "*" with no
        /// space.
        /// </summary>
        [XmlIgnore]
        public string FileName
        {
            get
            {
                if (FilePath == null)
                {
                    ResourceDictionary globalRes = Application.Current.Resources.MergedDictionaries[0];
                    return (string)globalRes["Doc_Hdr_Default"]
                        + (IsDirty ? " *" : "");
                }
                else
                {
                    return Path.GetFileName(FilePath) + (IsDirty ? "*" : "");
                }
            }
            // The assigned value is ignored; assigning anything only makes bindings re-read the
            // computed name.
            set 
            { 
                RaisePropertyChanged("FileName"); 
            }
        }

        [XmlAttribute]
        public string FilePath
        {
            get
            {
                return _filePath;
            }
            // Assigning the same path does nothing. A new path notifies FilePath, FileName and
            // Title. ContentId only follows the path when a file exists there; otherwise it keeps
            // its old value.
            set
            {
                if (_filePath != value)
                {
                    _filePath = value;
                    RaisePropertyChanged("FilePath");
                    RaisePropertyChanged("FileName");
                    RaisePropertyChanged("Title");
                    if (File.Exists(_filePath))
                    {
                        ContentId = _filePath;
                    }
                }
            }
        }

        /// <summary>
        /// Lower bound for zooming via the Scaling command; a zoom step that would go below it is
        /// dropped rather than clamped.
        /// </summary>
        [XmlIgnore]
        public double MinUnitSize
        {
            get
            {
                return _minUnitSize;
            }
            set
            {
                _minUnitSize = value;
                RaisePropertyChanged("MinUnitSize");
            }
        }

        /// <summary>
        /// Upper bound for zooming via the Scaling command, with the same drop-not-clamp rule.
        /// </summary>
        [XmlIgnore]
        public double MaxUnitSize
        {
            get
            {
                return _maxUnitSize;
            }
            set
            {
                _maxUnitSize = value;
                RaisePropertyChanged("MaxUnitSize");
            }
        }

        [XmlIgnore]
        public double UnitSizeStep
        {
            get
            {
                return 0.1;
            }
        }

        /// <summary>
        /// The value lives in application settings, not in this object, so it is shared by all open
        /// documents and is also written to the file. Values are rounded to one decimal, for
        /// example 50.16 is stored as 50.2.
        /// </summary>
        [XmlAttribute]
        public double UnitSize
        {
            get
            {
                return Settings.Default.UnitSize;
            }
            set
            {
                Settings.Default.UnitSize = Math.Round(value, 1);
                RaisePropertyChanged("UnitSize");
                RaisePropertyChanged("UnitSizeStep");
                // The waveform width is UnitSize times the channel length, so it must be re-read
                // after every zoom change.
                RaisePropertyChanged("WaveFormLength");
            }
        }

        [XmlAttribute]
        public int LineHeight
        {
            get
            {
                return _lineHeight;
            }
            // Written both to this document and to the settings default, so a document created
            // afterwards starts with the last height used.
            set
            {
                _lineHeight = value;
                Settings.Default.LineHeight = value;
                RaisePropertyChanged("LineHeight");
            }
        }

        [XmlIgnore]
        public int ProjectSize
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// True only when no line has any items, including when there are no lines at all; the line
        /// height can only change while all lines are empty.
        /// </summary>
        [XmlIgnore]
        public bool LineHeightChangingAvailable
        {
            get
            {
                foreach (TimeLineViewModel timeLine in TimeLines)
                {
                    if (timeLine.Items.Count > 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        [XmlIgnore]
        public override Uri IconSource
        {
            get
            {
                return new Uri("/PixelTuner;component/Images/document.png", UriKind.RelativeOrAbsolute);
            }
        }

        /// <summary>
        /// Returns the first selected line in collection order, or null; the rest of the class
        /// mostly keeps at most one line selected.
        /// </summary>
        public TimeLineViewModel SelectedTimeline
        {
            get
            {
                foreach (TimeLineViewModel timeLine in TimeLines)
                {
                    if (timeLine.IsSelected)
                    {
                        return timeLine;
                    }
                }
                return null;
            }
        }

        [XmlAttribute]
        public string AudioPath
        {
            get;
            set;
        }

        /// <summary>
        /// For example, UnitSize 20 and ChannelLength 30 give 600. The value is 0 when there is no
        /// player.
        /// </summary>
        [XmlIgnore]
        public double WaveFormLength
        {
            get
            {
                if (SoundPlayer == null)
                {
                    return 0.0;
                }
                return Settings.Default.UnitSize * SoundPlayer.ChannelLength;
            }
            set
            {

            }
        }

        [XmlIgnore]
        public IWaveformPlayer SoundPlayer
        {
            get
            {
                return _soundPlayer;
            }
            set
            {
                _soundPlayer = value;
                RaisePropertyChanged("SoundPlayer");
            }
        }

        [XmlIgnore]
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            // Only a real change notifies. FileName is notified too, so the "*" appears or
            // disappears with the flag.
            set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    RaisePropertyChanged("IsDirty");
                    RaisePropertyChanged("FileName");
                }
            }
        }

        #region SaveCommand

        /// <summary>
        /// Each command is built lazily on first access and then reused, so bindings always get the
        /// same instance.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    _saveCommand = new RelayCommand((p) => OnSave(p), (p) => CanSave(p));
                }
                return _saveCommand;
            }
        }

        /// <summary>
        /// Save is only offered when there are unsaved changes; Save As is always offered.
        /// </summary>
        private bool CanSave(object parameter)
        {
            return IsDirty;
        }

        private void OnSave(object parameter)
        {
            // The second argument is false here and true for Save As; the root view model handles
            // the actual writing.
            RootViewModel.This.Save(this, false);
        }

        #endregion

        #region SaveAsCommand

        public ICommand SaveAsCommand
        {
            get
            {
                if (_saveAsCommand == null)
                {
                    _saveAsCommand = new RelayCommand((p) => OnSaveAs(p), (p) => CanSaveAs(p));
                }
                return _saveAsCommand;
            }
        }

        private bool CanSaveAs(object parameter)
        {
            return true;
        }

        private void OnSaveAs(object parameter)
        {            
            RootViewModel.This.Save(this, true);
        }

        #endregion

        #region CloseCommand

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand((p) => OnClose(), (p) => CanClose());
                }
                return _closeCommand;
            }
        }

        private bool CanClose()
        {
            return true;
        }

        private void OnClose()
        {
            RootViewModel.This.Close(this);
        }

        #endregion

        #region AddLineCommand

        public ICommand AddLine
        {
            get
            {
                if (_addLineCommand == null)
                {
                    _addLineCommand = new RelayCommand((p) => OnAddLine(p), (p) => CanAddLine(p));
                }
                return _addLineCommand;
            }
        }

        /// <summary>
        /// Allows lines while the count is below 254, so the document can hold at most 254 lines;
        /// at 253 one more can still be added.
        /// </summary>
        private bool CanAddLine(object parameter)
        {
            return TimeLines.Count < 254;
        }

        private void OnAddLine(object parameter)
        {
            // Adding raises _timeLines_CollectionChanged, which colours, parents and selects the
            // new line and marks the file dirty.
            _timeLines.Add(new TimeLineViewModel());
        }

        #endregion

        #region OpenAudioCommand

        public ICommand OpenAudio
        {
            get
            {
                if (_openAudioCommand == null)
                {
                    _openAudioCommand = new RelayCommand((p) => OnOpenAudio(p), (p) => CanOpenAudio(p));
                }
                return _openAudioCommand;
            }
        }

        private bool CanOpenAudio(object parameter)
        {
            return true;
        }

        private void OnOpenAudio(object parameter)
        {
            var dlg = new OpenFileDialog();

            dlg.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // Only .mp3 files are offered in the dialog.
            dlg.Filter = "Audio file|*.mp3";
            string selectedFile;

            // A string parameter naming an existing file is opened directly with no dialog. Only
            // the dialog branch below writes AudioPath.
            if (parameter is string && File.Exists((string)parameter))
            {
                selectedFile = (string)parameter;
                ((NAudioEngine)SoundPlayer).OpenFile(selectedFile);
                RaisePropertyChanged("WaveFormLength");
            }
            else if (dlg.ShowDialog() == true)
            {
                selectedFile = dlg.FileName;
                // Re-checked because the dialog result alone does not guarantee the file still
                // exists when it is opened.
                if (File.Exists(selectedFile))
                {
                    ((NAudioEngine)SoundPlayer).OpenFile(selectedFile);
                    RaisePropertyChanged("WaveFormLength");
                    AudioPath = selectedFile;
                }
            }
        }

        #endregion

        #region PlayAudioCommand

        public ICommand PlayAudio
        {
            get
            {
                if (_playAudioCommand == null)
                {
                    _playAudioCommand = new RelayCommand((p) => OnPlayAudio(p), (p) => CanPlayAudio(p));
                }
                return _playAudioCommand;
            }
        }

        /// <summary>
        /// The enable state follows the engine's own CanPlay flag; the pause and stop commands
        /// below do the same with CanPause and CanStop.
        /// </summary>
        private bool CanPlayAudio(object parameter)
        {
            return SoundPlayer != null && ((NAudioEngine)SoundPlayer).CanPlay;
        }

        private void OnPlayAudio(object parameter)
        {
            ((NAudioEngine)SoundPlayer).Play();
        }

        #endregion

        #region PauseAudioCommand

        public ICommand PauseAudio
        {
            get
            {
                if (_pauseAudioCommand == null)
                {
                    _pauseAudioCommand = new RelayCommand((p) => OnPauseAudio(p), (p) => CanPauseAudio(p));
                }
                return _pauseAudioCommand;
            }
        }

        private bool CanPauseAudio(object parameter)
        {
            return SoundPlayer != null && ((NAudioEngine)SoundPlayer).CanPause;
        }

        private void OnPauseAudio(object parameter)
        {
            ((NAudioEngine)SoundPlayer).Pause();
        }

        #endregion

        #region StopAudioCommand

        public ICommand StopAudio
        {
            get
            {
                if (_stopAudioCommand == null)
                {
                    _stopAudioCommand = new RelayCommand((p) => OnStopAudio(p), (p) => CanStopAudio(p));
                }
                return _stopAudioCommand;
            }
        }

        private bool CanStopAudio(object parameter)
        {
            return SoundPlayer != null && ((NAudioEngine)SoundPlayer).CanStop;
        }

        private void OnStopAudio(object parameter)
        {
            // The position is rewound to the engine's initial position before stopping, so the
            // next play starts from there.
            var nAudio = ((NAudioEngine)SoundPlayer);
            nAudio.ChannelPosition = nAudio.InitialChannelPosition;
            nAudio.Stop();
        }

        #endregion

        #region ScalingCommand

        public ICommand Scaling
        {
            get
            {
                if (_scalingCommand == null)
                {
                    _scalingCommand = new RelayCommand((p) => OnScaling(p), (p) => CanScaling(p));
                }
                return _scalingCommand;
            }
        }

        private bool CanScaling(object parameter)
        {
            // Zooming is only offered once an audio file has produced waveform data.
            return SoundPlayer != null && ((NAudioEngine)SoundPlayer).WaveformData != null;
        }

        /// <summary>
        /// The parameter must be a boxed double, and it is scaled by 8 before GetScaleRate. For
        /// example, parameter 1 at UnitSize 50 gives 8/50 = 0.16, so 50.16 is stored as 50.2. At
        /// UnitSize 120 the same step is 8/10 = 0.8. A step that leaves the min-max range is
        /// ignored.
        /// </summary>
        private void OnScaling(object parameter)
        {
            var delta = GetScaleRate((double)parameter*8, UnitSize);
            if (UnitSize + delta >= MinUnitSize && UnitSize + delta <= MaxUnitSize)
            {
                UnitSize += delta;
            }
        }

        #endregion

        private void NAudioEngine_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ChannelPosition":
                    // Every move of the playback position refreshes the preview to the item under
                    // the cursor in the selected line.
                    UpdatePreview(SoundPlayer.CurrentTime);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the whole project file, honouring the CollapseGaps setting, only to measure its
        /// encoded size at the given height; the descriptors are filled as a side effect of
        /// CreateProjectFile.
        /// </summary>
        public int EvaluateBinarySize(byte targetHeight)
        {
            ColorDepth colorDepth;
            var descriptors = new List<ImagesCollectionItem>();

            var file = this.CreateProjectFile(descriptors, targetHeight, out colorDepth, Properties.Settings.Default.CollapseGaps);
            var collection = new ImagesCollection(descriptors);

            return file.GetBinarySize(collection, targetHeight);
        }

        public List<byte> GetBinaryPresentation(int targetHeight)
        {
            // The height is cast without a check; for example, 300 becomes 44.
            byte height = (byte)targetHeight;
            ColorDepth colorDepth;
            var descriptors = new List<ImagesCollectionItem>();

            var file = this.CreateProjectFile(descriptors, height, out colorDepth, Properties.Settings.Default.CollapseGaps);
            var collection = new ImagesCollection(descriptors);

            return file.GetBinary(collection, height);
        }

        /// <summary>
        /// Converts every non-empty line into a PixelTimelineFile. It also appends one
        /// ImagesCollectionItem to descriptors for each image, blank images included, so
        /// descriptors runs in step with the images across all lines. Durations are in 100 ms units
        /// and are truncated by the ushort cast.
        /// </summary>
        private PixelProjectFile CreateProjectFile(List<ImagesCollectionItem> descriptors, byte targetHeight, out ColorDepth depth, bool collapseGaps = true)
        {
            var fileResult = new PixelProjectFile();
            // BW is the fallback when the ColorDepth setting is missing or does not parse.
            depth = ColorDepth.BW;
            try
            {
                depth = (ColorDepth)Enum.Parse(typeof(ColorDepth), Settings.Default.ColorDepth);
            }
            catch { }

            foreach (var timeLine in _timeLines)
            {
                if (timeLine.Items.Count == 0) continue;

                var timelineFile = new PixelTimelineFile();
                // Tracks where the previous item ended, starting from the line's Start; gaps and
                // collapsed durations are measured from it.
                var timelinePosition = timeLine.Start.Value;

                foreach (var item in timeLine.Items)
                {
                    var actualPath = item.FullName.ToLower();

                    // Adding blank image if there is a blank space before this image
                    if (!collapseGaps && (item.StartTime.Value - timelinePosition).TotalMilliseconds > Settings.Default.GapMinimumSize)
                    {
                        // For example, a 1,250 ms gap becomes 12 units. The blank image borrows
                        // the following item's Stretching, and its descriptor has a null path.
                        var blankLength = (ushort)((item.StartTime.Value - timelinePosition).TotalMilliseconds / 100);
                        var blankPixelImage = new PixelImageFile(null, (ushort)item.Stretching, blankLength);
                        timelineFile.Images.Add(blankPixelImage);

                        descriptors.Add(new ImagesCollectionItem(null, targetHeight, depth));
                    }

                    // With collapseGaps, the item starts where the last one ended, so any gap is
                    // absorbed into its duration. For example, a line starting at 0 with an item
                    // from 1 s to 3 s gives duration 30; without collapsing, and with a gap above
                    // the minimum, it gives a blank of 10 followed by 20.
                    var startTime = collapseGaps ? timelinePosition : item.StartTime.Value;

                    // Calculation of duration.
                    var duration = (ushort)((item.EndTime.Value - startTime).TotalMilliseconds / 100);

                    var pixelImageFile = new PixelImageFile(actualPath, (ushort)item.Stretching, duration);
                    descriptors.Add(new ImagesCollectionItem(actualPath, targetHeight, depth));
                    // Brightness goes on both the image and its descriptor, but LaserOn only on
                    // the descriptor.
                    pixelImageFile.Brightness = descriptors[descriptors.Count - 1].Brightness = item.Brightness;
                    descriptors[descriptors.Count - 1].LaserOn = item.LaserOn;

                    timelineFile.Images.Add(pixelImageFile);

                    timelinePosition = item.EndTime.Value;
                }
                fileResult.TimeLines.Add(timelineFile);
            }

            return fileResult;
        }

        /// <summary>
        /// Types an XmlSerializer for this class must be told about; a new list is built on each
        /// access.
        /// </summary>
        [XmlIgnore]
        public static List<Type> ExtraTypes
        {
            get
            {
                var extraTypes = new List<Type>() {typeof (TimeLineViewModel)};
                extraTypes.AddRange(TimeLineViewModel.ExtraTypes);
                return extraTypes;
            }
        }

        /// <summary>
        /// Counts all devices known to DeviceHelper, not just the wrapped pixel devices. For
        /// example, 3 devices give 3*15+20 = 65, and none gives 0.
        /// </summary>
        public int MemoryListHeight
        {
            get
            {
                if (DeviceHelper.Devices.Count == 0)
                {
                    return 0;
                }
                return DeviceHelper.Devices.Count * 15 + 20;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} < {1} >", FileName, FilePath);
        }

        /// <summary>
        /// The divisor shrinks as zoom grows, so steps get coarser when zoomed in: above 100 it is
        /// delta/10, above 500 delta/2, and above 1000 the full delta. Thresholds are strict, so
        /// exactly 100 still uses delta/50.
        /// </summary>
        public static double GetScaleRate(double delta, double unitSize)
        {
            double change = delta / 50;
            if (unitSize > 100)
                change = delta / 10;
            if (unitSize > 500)
                change = delta / 2;
            if (unitSize > 1000)
                change = delta;
            return change;
        }

        #region Editing selected objects

        /// <summary>
        /// Without Ctrl or Shift, the click first clears everything, so it starts a new selection.
        /// The selected line is looked up after that clearing, so with no modifier it is null and
        /// only the else branch below can run for items. altHold is not read.
        /// </summary>
        internal void SetSelection(object dataContext, bool ctrlHold, bool shiftHold, bool altHold)
        {
            if (!ctrlHold && !shiftHold)
            {
                ClearSelection();
            }

            TimeLineViewModel selectedTimeLine = null;

            foreach (var timeLine in TimeLines)
            {
                selectedTimeLine = timeLine.IsSelected ? timeLine : null;
                if (selectedTimeLine != null)
                {
                    break;
                }
            }

            if (dataContext is TimeLineViewModel)
            {
                var timeLine = dataContext as TimeLineViewModel;
                timeLine.IsSelected = true;
                selectedTimeLine = timeLine;
            }
            else if (dataContext is TimeLineItemViewModel)
            {
                var item = dataContext as TimeLineItemViewModel;
                // While items are already selected, only items in the currently selected line can
                // be changed: Ctrl on a selected item deselects it, and any click on an unselected
                // one adds it. Clicks on items in other lines do nothing.
                if (_selectedItems.Count > 0)
                {
                    if (selectedTimeLine != null && item.Parent == selectedTimeLine)
                    {
                        if (item.IsSelected && ctrlHold)
                        {
                            _selectedItems.Remove(item);
                            item.IsSelected = false;
                        }
                        else if (!item.IsSelected)
                        {
                            _selectedItems.Add(item);
                            item.IsSelected = true;
                        }
                    }
                }
                else
                {
                    // The first picked item also selects its parent line, which sets the line that
                    // later modified clicks are limited to.
                    _selectedItems.Add(item);
                    item.IsSelected = true;
                    ((TimeLineViewModel)item.Parent).IsSelected = true;
                }

                // Whatever item remains selected after the click is shown in the root player.
                if (item.IsSelected)
                {
                    RootViewModel.This.ProjectPlayerModel.DisplayModel = item;
                }
            }
        }

        internal void CopySelectedItems()
        {
            RootViewModel.This.CopiedItems.Clear();
            RootViewModel.This.CopiedTimeline = null;

            // Sorted by start time so the clones are copied, and later pasted, in time order; the
            // sorted list replaces the selection list.
            _selectedItems = _selectedItems.OrderBy(i => i.StartTime).ToList();

            foreach (var item in _selectedItems)
            {
                RootViewModel.This.CopiedItems.Add((TimeLineItemViewModel)item.Clone());
            }

            // When no items were selected, the selected line itself is copied instead. It is
            // stored by reference and cloned on each paste.
            if (RootViewModel.This.CopiedItems.Count == 0)
            {
                TimeLineViewModel timeline = null;

                try
                {
                    // First throws when no line is selected; the catch leaves timeline null, so
                    // nothing is copied.
                    timeline = TimeLines.First(line => line.IsSelected);
                }
                catch { }

                if (timeline != null)
                {
                    RootViewModel.This.CopiedTimeline = timeline;
                }
            }
            // Copying always ends with nothing selected.
            ClearSelection();
        }

        internal void PasteSelectedItems()
        {
            if (RootViewModel.This.CopiedTimeline != null)
            {
                var timeline = RootViewModel.This.CopiedTimeline;
                // Only the first item's height is compared with this document's line height, and a
                // mismatch cancels the paste before any line is added.
                if (timeline.Items.Count > 0 && ((TimeLineItemViewModel)timeline.Items[0]).ActualHeight != this.LineHeight)
                {
                    MessageBox.Show((string)Application.Current.TryFindResource("Global_ImagesHeightMismatch"));
                    return;
                }
                // The clone is added to TimeLines, so the collection handler selects it. That
                // makes it the SelectedTimeline used by the item paste below.
                TimeLines.Add(RootViewModel.This.CopiedTimeline.Clone());
            }

            var selTimeline = SelectedTimeline;
            if (selTimeline != null)
            {
                ITimeLineDataItem insertAfter = null;
                foreach (var item in selTimeline.Items)
                {
                    if (item.IsSelected)
                    {
                        insertAfter = item;
                        break;
                    }
                }

                // Items go at the index of the first selected item in the line, or at the end when
                // none is selected.
                var start = selTimeline.Items.Count;
                if (insertAfter != null)
                {
                    start = selTimeline.Items.IndexOf(insertAfter);
                }

                // Every copied item's height is checked before anything is inserted, so a single
                // mismatch cancels the whole paste.
                foreach (var item in RootViewModel.This.CopiedItems)
                {
                    if (item.ActualHeight != this.LineHeight)
                    {
                        MessageBox.Show(((string)Application.Current.TryFindResource("Global_ImagesHeightMismatch")).Replace("\"", ""));
                        return;
                    }
                }
                selTimeline.InsertItems(RootViewModel.This.CopiedItems, start);
            }
        }

        /// <summary>
        /// Each removal fires the line's item handler, which marks the file dirty and refreshes
        /// LineHeightChangingAvailable.
        /// </summary>
        internal void DeleteSelectedItems()
        {
            _selectedItems.ForEach(i => ((TimeLineViewModel)i.Parent).Items.Remove(i));
            _selectedItems.Clear();
        }

        /// <summary>
        /// Resets both the line and item IsSelected flags and empties _selectedItems, so the flags
        /// and the list agree again.
        /// </summary>
        private void ClearSelection()
        {
            foreach (var timeLine in TimeLines)
            {
                timeLine.IsSelected = false;
            }
            _selectedItems.ForEach(i => i.IsSelected = false);
            _selectedItems.Clear();
        }

        #endregion

        /// <summary>
        /// Passes the collection change arguments on to FileChanged listeners; the constructor's
        /// listener sets IsDirty.
        /// </summary>
        protected void OnFileChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (FileChanged != null)
            {
                FileChanged(sender, e);
            }
        }

        public event EventHandler FileChanged;

        /// <summary>
        /// A public field, not a property; XmlIgnore keeps it out of the saved file.
        /// </summary>
        [XmlIgnore]
        public InitializePlaybackDelegate InitializePlayback;

        private ObservableCollection<TimeLineViewModel> _timeLines = new ObservableCollection<TimeLineViewModel>();
        private string _filePath;
        /// <summary>
        /// The dark and light brushes alternate as line backgrounds by row index.
        /// </summary>
        private Brush _darkLineColor = new SolidColorBrush(Color.FromArgb(255, 64, 64, 64));
        private Brush _lightLineColor = new SolidColorBrush(Color.FromArgb(255, 70, 70, 70));
        private IWaveformPlayer _soundPlayer;
        private bool _isDirty;
        private RelayCommand _saveCommand;
        private RelayCommand _saveAsCommand;
        private RelayCommand _closeCommand;
        private RelayCommand _addLineCommand;
        private RelayCommand _openAudioCommand;
        private RelayCommand _playAudioCommand;
        private RelayCommand _pauseAudioCommand;
        private RelayCommand _stopAudioCommand;
        private RelayCommand _scalingCommand;
        /// <summary>
        /// Default zoom bounds for the Scaling command; both can be changed through MinUnitSize and
        /// MaxUnitSize.
        /// </summary>
        private double _minUnitSize = 17.88;
        private double _maxUnitSize = 140.0;
        private int _lineHeight = Settings.Default.LineHeight;
        /// <summary>
        /// Items chosen through SetSelection, possibly across clicks; copy, delete and
        /// ClearSelection act on this list and keep each item's IsSelected flag in step with it.
        /// </summary>
        private List<TimeLineItemViewModel> _selectedItems = new List<TimeLineItemViewModel>();

        public delegate void InitializePlaybackDelegate(NAudioEngine soundEngine);
    }
}
