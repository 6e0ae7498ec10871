/*
 * Holds one track of timed items for a file and keeps that list consistent as items are pasted,
 * cut, shifted and looked up by time. The observable Items collection is the store: the XML-facing
 * XmlItems list is built around it in the constructor, and each item added to it is pointed back
 * at this track. The move, delete and clone commands act on the parent file's TimeLines list, so
 * they are disabled or do nothing until Parent is set. Pasting and time lookup both treat items as
 * lying in ascending time order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using System.Windows.Input;
using Common.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using PixelTuner.Properties;
using System.ComponentModel;
using System.Windows.Media;

namespace PixelTuner.ViewModel
{
    public class TimeLineViewModel:INotifyPropertyChanged
    {
        private FileViewModel _parent;
        private Brush _backGround;
        private bool _isSelected;
        private bool _isChanged;
        private double _defaultLength;
        private DateTime? _start = DateTime.MinValue.AddYears(1);
        private DelegatedIList<TimeLineItemViewModel, ViewModel.Serialization.TimeLineItem> _xmlItems;
        private ObservableCollection<ITimeLineDataItem> _items = new ObservableCollection<ITimeLineDataItem>();

        public TimeLineViewModel()
        {
            // XmlItems is constructed around the same _items collection that Items exposes, rather
            // than being filled separately.
            _xmlItems = new DelegatedIList<TimeLineItemViewModel, ViewModel.Serialization.TimeLineItem>(_items);
            // Subscribing here means items added later, whether by InsertItems, Clone or anything
            // else using Items, get this track as their Parent.
            _items.CollectionChanged += new NotifyCollectionChangedEventHandler(_items_CollectionChanged);
        }

        /// <summary>
        /// Only Add actions are handled; each new item must be a TimeLineItemViewModel, otherwise
        /// the cast in the loop throws InvalidCastException.
        /// </summary>
        void _items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (TimeLineItemViewModel item in e.NewItems)
                {
                    item.Parent = this;
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public FileViewModel Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public Brush Background
        {
            get
            {
                return _backGround;
            }
            set
            {
                _backGround = value;
                RaisePropertyChanged("Background");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value; 
                RaisePropertyChanged("IsSelected");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }
            // Any assignment, true or false, marks the owning file dirty when Parent is set.
            set
            {
                _isChanged = value; 
                if (Parent != null)
                {
                    Parent.IsDirty = true;
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public double DefaultTimeInterval
        {
            get
            {
                // The getter reads the DefaultDuration application setting on every call and
                // stores it in the field before returning it.
                return _defaultLength = Settings.Default.DefaultDuration;
            }
            set
            {
                _defaultLength = value;
                RaisePropertyChanged("DefaultTimeInterval");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DateTime? Start
        {
            get
            {
                return _start;
            }
            set
            {
                _start = value; RaisePropertyChanged("Start");
            }
        }

        /// <summary>
        /// Serialized as repeated Item elements of type Serialization.TimeLineItem; every other
        /// settable property here carries XmlIgnore, so these items are what the attributes write
        /// out.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Item", Type = typeof(ViewModel.Serialization.TimeLineItem))]
        public DelegatedIList<TimeLineItemViewModel, ViewModel.Serialization.TimeLineItem> XmlItems
        {
            get
            {
                return _xmlItems;
            }
            set
            {
                _xmlItems = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public System.Collections.ObjectModel.ObservableCollection<ITimeLineDataItem> Items
        {
            get
            {
                // Recreates an empty collection if the setter was given null, so this getter never
                // returns null.
                if (_items==null)
                {
                    _items = new ObservableCollection<ITimeLineDataItem>();
                }
                return _items;
            }
            set
            {
                _items = value;
                RaisePropertyChanged("Items");
            }
        }


        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;


        private RelayCommand _moveUpCommand;
        public ICommand MoveUp
        {
            get
            {
                // The command is created on first access and cached, so every binding gets the
                // same instance.
                if (_moveUpCommand == null)
                {
                    _moveUpCommand = new RelayCommand((p) => OnMoveUp(p), (p) => CanMoveUp(p));
                }
                return _moveUpCommand;
            }
        }
        private bool CanMoveUp(object parameter)
        {
            if (Parent != null)
            {
                // Position is looked up in the parent's TimeLines on each check; an index of 0, or
                // any lower value, disables moving up.
                int curPos = Parent.TimeLines.IndexOf(this);
                return curPos > 0;
            }
            else
            {
                return false;
            }
        }
        private void OnMoveUp(object parameter)
        {
            if (Parent != null)
            {
                int curPos = Parent.TimeLines.IndexOf(this);
                // Shifts this track one slot earlier, for example from index 3 to 2; CanMoveUp
                // keeps curPos above 0.
                Parent.TimeLines.Move(curPos, curPos - 1);
            }
        }




        private RelayCommand _moveDownCommand;
        public ICommand MoveDown
        {
            get
            {
                if (_moveDownCommand == null)
                {
                    _moveDownCommand = new RelayCommand((p) => OnMoveDown(p), (p) => CanMoveDown(p));
                }
                return _moveDownCommand;
            }
        }

        private bool CanMoveDown(object parameter)
        {
            if (Parent != null)
            {
                int curPos = Parent.TimeLines.IndexOf(this);
                // With 4 tracks, the one at index 3 fails 3 < 3, so the last track cannot move
                // down.
                return curPos < Parent.TimeLines.Count - 1;
            }
            else
            {
                return false;
            }
        }
        private void OnMoveDown(object parameter)
        {
            if (Parent != null)
            {
                int curPos = Parent.TimeLines.IndexOf(this);
                Parent.TimeLines.Move(curPos, curPos + 1);
            }
        }

        private RelayCommand _deleteLineCommand;
        public ICommand DeleteLine
        {
            get
            {
                if (_deleteLineCommand == null)
                {
                    _deleteLineCommand = new RelayCommand((p) => OnDeleteLine(p), (p) => CanDeleteLine(p));
                }
                return _deleteLineCommand;
            }
        }
        private bool CanDeleteLine(object parameter)
        {
            // At least one track must remain in the file, so deleting is disabled when this is the
            // only one.
            return Parent != null && Parent.TimeLines.Count > 1;
        }
        private void OnDeleteLine(object parameter)
        {
            if (Parent != null)
            {
                Parent.TimeLines.Remove(this);
            }
        }

        private RelayCommand _cloneLineCommand;
        public ICommand CloneLine
        {
            get
            {
                if (_cloneLineCommand == null)
                {
                    _cloneLineCommand = new RelayCommand((p) => OnCloneLine(p), (p) => CanCloneLine(p));
                }
                return _cloneLineCommand;
            }
        }
        private bool CanCloneLine(object parameter)
        {
            // A track can be cloned only when it has a parent list and at least one item.
            return Parent != null && Parent.TimeLines != null && Items!=null && Items.Count>0;
        }
        private void OnCloneLine(object parameter)
        {
            int curIdx = Parent.TimeLines.IndexOf(this);
            // Places the copy directly after this track, for example a track at index 1 gets its
            // clone at index 2.
            Parent.TimeLines.Insert(curIdx + 1, Clone());
        }

        internal TimeLineViewModel Clone()
        {
            // The copy has no Parent until it is inserted into a list; its items get the copy as
            // Parent through the CollectionChanged handler as they are added. Each item is cast
            // with as before Clone, so an item that is not a TimeLineItemViewModel gives a
            // NullReferenceException.
            TimeLineViewModel clone = new TimeLineViewModel();
            clone.DefaultTimeInterval = this.DefaultTimeInterval;
            clone.Start = this.Start;
            foreach (ITimeLineDataItem item in this.Items)
            {
                clone.Items.Add((ITimeLineDataItem)(item as TimeLineItemViewModel).Clone());
            }
            return clone;
        }


        [System.Xml.Serialization.XmlIgnore]
        public static List<Type> ExtraTypes
        {
            get
            {
                // Builds a new one-element list on each call.
                List<Type> types = new List<Type>();
                types.Add(typeof(ViewModel.Serialization.TimeLineItem));
                return types;
            }
        }


        internal void InsertItems(ObservableCollection<TimeLineItemViewModel> itemsToPaste, int insertIndex)
        {
            // Pasting nothing is a no-op; otherwise insertIndex must lie between 0 and
            // Items.Count, and every pasted item needs a StartTime, since the first one's Value is
            // read.
            if (itemsToPaste.Count > 0)
            {
                // The pasted block starts at Start for index 0 or an empty track, otherwise at the
                // end of the item just before insertIndex.
                DateTime newStartTime = GetStartTimeByIndex(insertIndex).Value;
                TimeSpan moveInterval = newStartTime - itemsToPaste.First().StartTime.Value; // calculating time interval need to move for first item

                // Move all pasted items by moveInterval
                List<ITimeLineDataItem> movedItems = new List<ITimeLineDataItem>();
                foreach (TimeLineItemViewModel item in itemsToPaste)
                {
                    // Cloning leaves the items in itemsToPaste unchanged; only the copies are
                    // shifted and inserted.
                    ITimeLineDataItem movedItem = (ITimeLineDataItem)item.Clone();
                    movedItem.StartTime = movedItem.StartTime + moveInterval;
                    movedItem.EndTime = movedItem.EndTime + moveInterval;
                    movedItems.Add(movedItem);
                }

                // move items
                DateTime? end = movedItems.Last().EndTime;
                DateTime? start = movedItems.First().StartTime;
                // With CutNextItems set, existing items inside the pasted span are removed or
                // trimmed; otherwise items from the insertion point on are pushed later to make
                // room.
                if (Settings.Default.CutNextItems)
                {
                    CutItemsWithinInterval(start, end);
                }
                else
                {
                    if (insertIndex < Items.Count)
                    {
                        // Example: Items[1] ends at 10s, the pasted block ran 3s–8s and becomes
                        // 10s–15s, and Items[2] starts at 10s, so the shift is 5s.
                        // MoveItemsAfterIndex runs before the pasted copies are inserted, so they
                        // are not shifted themselves.
                        TimeSpan moveIntervalForNextEntries = end.Value - Items[insertIndex].StartTime.Value;
                        MoveItemsAfterIndex(start, moveIntervalForNextEntries);
                    }
                }

                // Insert moved items after begin index
                foreach (ITimeLineDataItem item in movedItems)
                {
                    // Advancing the index after each insert keeps the pasted items in their
                    // original order.
                    Items.Insert(insertIndex, item);
                    insertIndex++;
                }
            }
        }


        internal void CutItemsWithinInterval(DateTime? start, DateTime? end)
        {
            // Items lying wholly inside start to end are removed; one that starts inside but ends
            // later gets its start moved to end, for example 12s–20s with a span of 10s–15s
            // becomes 15s–20s. Items that start before start are left as they are. Matches are
            // collected first and handed to each item's DisposeMe command only after the loop over
            // Items has finished.
            List<ITimeLineDataItem> itemsToRemove = new List<ITimeLineDataItem>();
            foreach (ITimeLineDataItem item in Items)
            {
                if (item.EndTime <= end && item.StartTime >= start)
                {
                    itemsToRemove.Add(item);
                }
                else if (item.StartTime < end)
                {
                    if (item.StartTime >= start)
                    {
                        item.StartTime = end;
                    }
                }
            }

            itemsToRemove.ForEach(i => (i as TimeLineItemViewModel).DisposeMe.Execute(null));
        }

        internal void MoveItemsAfterIndex(DateTime? start, TimeSpan moveInterval)
        {
            // Items are chosen by start time, not by index: each one starting at or after start
            // moves by moveInterval. A zero or negative interval changes nothing, so pasting into
            // a gap at least as long as the block leaves later items in place.
            if (moveInterval.TotalMilliseconds > 0)
            {
                foreach (ITimeLineDataItem item in Items)
                {
                    if (item.StartTime >= start)
                    {
                        item.StartTime = item.StartTime + moveInterval;
                        item.EndTime = item.EndTime + moveInterval;
                    }
                }
            }
        }

        private DateTime? GetStartTimeByIndex(int idx)
        {
            // Returns where an item inserted at idx should start. With three items: idx 0 gives
            // Start, idx 2 gives Items[1].EndTime, idx 5 gives Items[2].EndTime, and an empty
            // track always gives Start.
            if (Items.Count == 0)
            {
                return Start;
            }
            else if (idx >= Items.Count)
            {
                return Items.Last().EndTime;
            }
            else if (idx == 0)
            {
                return Start;
            }
            return Items[idx - 1].EndTime;
        }

        /// <summary>
        /// Cached hit from the last lookup, so repeated lookups at nearby or later times skip a
        /// full scan. It is used only while it is still on this track.
        /// </summary>
        TimeLineItemViewModel _lastFoundItem;

        /// <summary>
        /// Search item by timepoint
        /// </summary>
        public TimeLineItemViewModel FindItemByTime(DateTime timePoint)
        {
            TimeLineItemViewModel foundedItem = null;
            // A cached item that has left this track is dropped, so it is neither returned nor
            // used as the starting point of a scan.
            if (!Items.Contains(_lastFoundItem))
            {
                _lastFoundItem = null;
            }

            // Intervals are half-open: an item covers its start time but not its end time, so a
            // time on a boundary belongs to the later item.
            if (_lastFoundItem != null && _lastFoundItem.StartTime.Value <= timePoint && _lastFoundItem.EndTime.Value > timePoint)
            {
                foundedItem = _lastFoundItem;
            }
            else if (_lastFoundItem != null)
            {
                // Scans forward from the cached item's position; the early break relies on
                // ascending start order, and a time earlier than the cached item's start ends this
                // scan at once and falls through to the full search.
                int lastIdx = Items.IndexOf(_lastFoundItem);

                for (int i = lastIdx; i < Items.Count; i++)
                {
                    if (timePoint >= Items[i].StartTime.Value && timePoint < Items[i].EndTime.Value)
                    {
                        foundedItem = _lastFoundItem = (TimeLineItemViewModel)Items[i];
                        break;
                    }
                    else if (timePoint < Items[i].StartTime.Value)
                    {
                        break;
                    }
                }
            }
            if (foundedItem == null)
            {
                // Full scan from the first item when there was no cache or the forward scan
                // missed. It stops at the first item starting after timePoint, so a time in a gap
                // or past the last item returns null and leaves the previous cache in place.
                foreach (ITimeLineDataItem item in Items)
                {
                    if (item.StartTime.Value <= timePoint && item.EndTime.Value > timePoint)
                    {
                        foundedItem = _lastFoundItem = (TimeLineItemViewModel)item;
                        break;
                    }
                    else if (timePoint < item.StartTime.Value)
                    {
                        break;
                    }
                }
            }

            return foundedItem;
        }
    }
}
