/*
 * Holds one image on a line: its file path, a lazily loaded and frozen bitmap, its start and end
 * times, and the stretching, brightness and laser values saved with it. The item commands open a
 * dialog, then change this item and, with "for all", every item after it on the Parent line, which
 * they reach through Parent.Items by index. Each command needs Parent, and its CanExecute checks
 * for it. Split and Clone create new items that share the loaded image, and ToType turns the item
 * into the serialization form, the reverse of TimeLineItem.ToType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common.Controls;
using Common.ViewModel;
using PixelTuner.Properties;

namespace PixelTuner.ViewModel
{
    /// <summary>
    /// An image file placed on a line, or listed in the image library. Saved as
    /// Serialization.TimeLineItem through IConvertible.
    /// </summary>
    public class TimeLineItemViewModel : ViewModelBase, ITimeLineDataItem, ICloneable, IConvertible
    {
        private string _fullName;
        private ImageSource _imageSource;
        private DateTime? _startTime;
        private DateTime? _endTime;
        /// <summary>
        /// Read from the settings each time an item is created, so a changed DefaultStretching
        /// applies only to items made afterwards; Clone overwrites it.
        /// </summary>
        private int _stretching = Settings.Default.DefaultStretching;
        private byte _brightness = 100;
        private bool _laserOn;
        private bool _isSelected;

        public TimeLineItemViewModel()
        {
        }

        /// <summary>
        /// A new item starts where an empty line starts and lasts DefaultDuration seconds.
        /// </summary>
        public TimeLineItemViewModel(FileInfo file)
        {
            _fullName = file.FullName;
            _startTime = DateTime.MinValue.AddYears(1);
            // The length comes from the DefaultDuration setting in seconds; with its default of 1,
            // the item covers one second.
            _endTime = _startTime.Value.AddSeconds(Settings.Default.DefaultDuration);
        }

        /// <summary>
        /// Null unless set from outside; Clone leaves it null. Every command that touches the line
        /// checks it in CanExecute.
        /// </summary>
        public TimeLineViewModel Parent { get; set; }

        public string FullName
        {
            get { return _fullName; }
        }

        public string Name
        {
            get { return Path.GetFileName(_fullName); }
        }

        /// <summary>
        /// Read on first use and cached whole (OnLoad), so the file is not kept open and can be
        /// replaced or deleted. A missing file gives null.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                // A missing file is not cached as a failure, so each get checks the disk again and
                // picks up the image once the file appears. IgnoreImageCache makes WPF read the
                // file again instead of reusing a bitmap cached for the same URI, so a replaced
                // file shows its new content. Freeze makes the bitmap read-only, so it can be
                // shared with clones and used from other threads.
                if (_imageSource == null && File.Exists(_fullName))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    image.UriSource = new Uri(_fullName);
                    image.EndInit();
                    image.Freeze();
                    _imageSource = image;
                }
                return _imageSource;
            }
        }

        /// <summary>
        /// The image's height in pixels, which must match the document's LineHeight.
        /// </summary>
        public int ActualHeight
        {
            get
            {
                var image = ImageSource as BitmapSource;
                // Gives 0 when the file is missing or the source is not a bitmap.
                return image == null ? 0 : image.PixelHeight;
            }
        }

        public DateTime? StartTime
        {
            get { return _startTime; }
            set { _startTime = value; RaisePropertyChanged("StartTime"); }
        }

        public DateTime? EndTime
        {
            get { return _endTime; }
            set { _endTime = value; RaisePropertyChanged("EndTime"); }
        }

        public int Stretching
        {
            get { return _stretching; }
            set { _stretching = value; RaisePropertyChanged("Stretching"); }
        }

        /// <summary>
        /// In percent: 100 is full brightness.
        /// </summary>
        public byte Brightness
        {
            get { return _brightness; }
            set { _brightness = value; RaisePropertyChanged("Brightness"); }
        }

        public bool LaserOn
        {
            get { return _laserOn; }
            set { _laserOn = value; RaisePropertyChanged("LaserOn"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; RaisePropertyChanged("IsSelected"); }
        }

        /// <summary>
        /// The copy shares the loaded image but has no line and is not selected.
        /// </summary>
        public object Clone()
        {
            return new TimeLineItemViewModel
            {
                _fullName = _fullName,
                _imageSource = _imageSource,
                _startTime = _startTime,
                _endTime = _endTime,
                _stretching = _stretching,
                _brightness = _brightness,
                _laserOn = _laserOn
            };
        }

        #region Commands

        private RelayCommand _disposeMeCommand;
        /// <summary>
        /// Removes the item from its line.
        /// </summary>
        public ICommand DisposeMe
        {
            get
            {
                if (_disposeMeCommand == null)
                {
                    // The execute delegate uses Parent without a check of its own and relies on
                    // CanExecute having returned true.
                    _disposeMeCommand = new RelayCommand((p) => Parent.Items.Remove(this), (p) => Parent != null);
                }
                return _disposeMeCommand;
            }
        }

        private RelayCommand _editItemCommand;
        public ICommand EditItem
        {
            get
            {
                if (_editItemCommand == null)
                {
                    _editItemCommand = new RelayCommand((p) => OnEditItem(p), (p) => Parent != null);
                }
                return _editItemCommand;
            }
        }

        /// <summary>
        /// Applies the dialog's values to this item. With "for all", the changed stretching,
        /// brightness, laser and length also go to every later item, and later items move with
        /// this item's end so their gaps are kept.
        /// </summary>
        private void OnEditItem(object parameter)
        {
            var win = new ItemWindow(this) { Owner = Application.Current.MainWindow };
            if (win.ShowDialog() != true)
            {
                return;
            }

            // The list is a snapshot: FollowingItems copies the line's items after this one before
            // anything moves.
            var items = new List<TimeLineItemViewModel> { this };
            if (win.ForAll)
            {
                items.AddRange(FollowingItems());
            }

            // The shift must be taken before EndTime is overwritten. Example: this item ends at 10
            // s and the dialog gives 12 s, so the shift is +2 s.
            var shift = win.End - EndTime.Value;
            StartTime = win.Start;
            EndTime = win.End;
            foreach (var item in items)
            {
                if (item != this)
                {
                    // Each later item moves by the change in the previous item's end. Continuing
                    // the example, a next item at 15–18 s becomes 17–20 s and the shift stays 2 s.
                    // If the length changed to 1 s, it becomes 17–18 s and the shift drops to 0,
                    // so the item after it keeps its old place and the gap before it.
                    var start = item.StartTime.Value + shift;
                    var end = win.DurationChanged ? start + win.Duration : item.EndTime.Value + shift;
                    shift = end - item.EndTime.Value;
                    item.StartTime = start;
                    item.EndTime = end;
                }
                // This item always takes every dialog value; later items take only those values
                // the dialog marks as changed.
                if (item == this || win.StretchingChanged)
                {
                    item.Stretching = win.Stretching;
                }
                if (item == this || win.BrightnessChanged)
                {
                    item.Brightness = win.Brightness;
                }
                if (item == this || win.LaserOnChanged)
                {
                    item.LaserOn = win.LaserOn;
                }
            }
            // Sets the line's IsChanged flag once, after all items are updated.
            Parent.IsChanged = true;
        }

        private RelayCommand _repeatItemCommand;
        public ICommand RepeatItem
        {
            get
            {
                if (_repeatItemCommand == null)
                {
                    // Evaluating ImageSource here loads the bitmap as a side effect; without a
                    // readable file, the command stays disabled.
                    _repeatItemCommand = new RelayCommand((p) => OnRepeatItem(p), (p) => Parent != null && ImageSource != null);
                }
                return _repeatItemCommand;
            }
        }

        private void OnRepeatItem(object parameter)
        {
            var win = new RepeatItemWindow(this) { Owner = Application.Current.MainWindow };
            // The window leaves Stretching at -1 when the count was refused.
            if (win.ShowDialog() == true && win.Stretching > 0)
            {
                // Only Stretching changes; the times stay as they were.
                Stretching = win.Stretching;
                Parent.IsChanged = true;
            }
        }

        private RelayCommand _splitItemCommand;
        public ICommand SplitItem
        {
            get
            {
                if (_splitItemCommand == null)
                {
                    _splitItemCommand = new RelayCommand((p) => OnSplitItem(p), (p) => Parent != null);
                }
                return _splitItemCommand;
            }
        }

        private void OnSplitItem(object parameter)
        {
            var win = new SplitItemWindow(this) { Owner = Application.Current.MainWindow };
            // A zero or negative length would never advance the split loop, so it ends the command
            // here.
            if (win.ShowDialog() != true || win.Duration <= TimeSpan.Zero)
            {
                return;
            }

            var items = new List<TimeLineItemViewModel> { this };
            if (win.ForAll)
            {
                items.AddRange(FollowingItems());
            }
            // Each Split looks up its own index again, so pieces inserted for one item do not
            // shift the next item's insertion point. The pieces themselves are not in the
            // snapshot, so they are not split again.
            items.ForEach(i => i.Split(win.Duration));
        }

        /// <summary>
        /// Cuts the item into consecutive pieces of the given length; the last piece keeps what is
        /// left. The pieces are inserted after the item on its line.
        /// </summary>
        private void Split(TimeSpan length)
        {
            var line = Parent;
            int index = line.Items.IndexOf(this);
            var end = EndTime.Value;
            var pieceStart = StartTime.Value + length;
            // An item no longer than the length is left whole.
            if (pieceStart >= end)
            {
                return;
            }
            // Example: an item from 0 to 10 s split at 4 s keeps 0–4 s, and the loop inserts 4–8 s
            // and 8–10 s right after it.
            EndTime = pieceStart;
            while (pieceStart < end)
            {
                // Each piece keeps this item's stretching, brightness, laser value and loaded
                // image.
                var piece = (TimeLineItemViewModel)Clone();
                piece.StartTime = pieceStart;
                pieceStart += length;
                piece.EndTime = pieceStart < end ? pieceStart : end;
                line.Items.Insert(++index, piece);
            }
        }

        private RelayCommand _replaceItemCommand;
        public ICommand ReplaceItem
        {
            get
            {
                if (_replaceItemCommand == null)
                {
                    _replaceItemCommand = new RelayCommand((p) => OnReplaceItem(p), (p) => Parent != null);
                }
                return _replaceItemCommand;
            }
        }

        /// <summary>
        /// Shows the chosen library image in place of this one; times and settings stay.
        /// </summary>
        private void OnReplaceItem(object parameter)
        {
            var win = new ReplaceItemWindow { Owner = Application.Current.MainWindow };
            // A cancelled dialog, or a selection that is not an image item, leaves the item
            // unchanged.
            var chosen = win.ShowDialog() == true ? win.SelectedItem as TimeLineItemViewModel : null;
            if (chosen == null)
            {
                return;
            }
            _fullName = chosen.FullName;
            // Clearing the cache makes the next ImageSource get load the chosen file; the four
            // notifications make bindings ask for the new path, name, image and height.
            _imageSource = null;
            RaisePropertyChanged("FullName");
            RaisePropertyChanged("Name");
            RaisePropertyChanged("ImageSource");
            RaisePropertyChanged("ActualHeight");
            Parent.IsChanged = true;
        }

        private IEnumerable<TimeLineItemViewModel> FollowingItems()
        {
            // ToList copies the items, so callers can insert into the line while walking the
            // result. An item not on the line has index -1, so Skip(0) would return the whole
            // line.
            return Parent.Items.Skip(Parent.Items.IndexOf(this) + 1).Cast<TimeLineItemViewModel>().ToList();
        }

        #endregion

        #region IConvertible Members

        /// <summary>
        /// Only the conversion to Serialization.TimeLineItem is supported; every other one throws.
        /// </summary>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            if (conversionType != typeof(Serialization.TimeLineItem))
            {
                throw new InvalidCastException();
            }
            // Null times are written as DateTime.MinValue. Parent, selection and the image itself
            // are not saved, only the path.
            return new Serialization.TimeLineItem
            {
                FullName = FullName,
                StartTime = StartTime.GetValueOrDefault(),
                EndTime = EndTime.GetValueOrDefault(),
                Stretching = Stretching,
                Brightness = Brightness,
                LaserOn = LaserOn
            };
        }

        public TypeCode GetTypeCode() { return TypeCode.Object; }
        public bool ToBoolean(IFormatProvider provider) { throw new InvalidCastException(); }
        public byte ToByte(IFormatProvider provider) { throw new InvalidCastException(); }
        public char ToChar(IFormatProvider provider) { throw new InvalidCastException(); }
        public DateTime ToDateTime(IFormatProvider provider) { throw new InvalidCastException(); }
        public decimal ToDecimal(IFormatProvider provider) { throw new InvalidCastException(); }
        public double ToDouble(IFormatProvider provider) { throw new InvalidCastException(); }
        public short ToInt16(IFormatProvider provider) { throw new InvalidCastException(); }
        public int ToInt32(IFormatProvider provider) { throw new InvalidCastException(); }
        public long ToInt64(IFormatProvider provider) { throw new InvalidCastException(); }
        public sbyte ToSByte(IFormatProvider provider) { throw new InvalidCastException(); }
        public float ToSingle(IFormatProvider provider) { throw new InvalidCastException(); }
        /// <summary>
        /// As with the serialized form, Convert.ToString on an item gives its path.
        /// </summary>
        public string ToString(IFormatProvider provider) { return FullName; }
        public ushort ToUInt16(IFormatProvider provider) { throw new InvalidCastException(); }
        public uint ToUInt32(IFormatProvider provider) { throw new InvalidCastException(); }
        public ulong ToUInt64(IFormatProvider provider) { throw new InvalidCastException(); }

        #endregion
    }
}
