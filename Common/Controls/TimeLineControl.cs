using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Common.Controls
{
    /// <summary>
    /// Shows one line's ITimeLineDataItem items side by side in time: an item starts
    /// (StartTime - Start) seconds times UnitSize pixels from the left and is (EndTime -
    /// StartTime) seconds times UnitSize pixels wide. Each item is shown by ItemTemplate in a
    /// ContentPresenter whose DataContext is the item, so a hit test finds the item; the empty
    /// parts of the line keep the control's own DataContext. The control's Width follows the end
    /// of its last item (at least MinWidth), and the left button drags an item in AnchorStep
    /// steps without passing its neighbours or Start.
    /// </summary>
    public class TimeLineControl : Panel
    {
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items",
            typeof(IEnumerable), typeof(TimeLineControl), new PropertyMetadata(null, OnItemsChanged));

        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate",
            typeof(DataTemplate), typeof(TimeLineControl), new PropertyMetadata(null, OnItemsChanged));

        /// <summary>
        /// Pixels per second.
        /// </summary>
        public static readonly DependencyProperty UnitSizeProperty = DependencyProperty.Register("UnitSize",
            typeof(double), typeof(TimeLineControl), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure, OnLayoutChanged));

        /// <summary>
        /// The time at the control's left edge.
        /// </summary>
        public static readonly DependencyProperty StartProperty = DependencyProperty.Register("Start",
            typeof(DateTime?), typeof(TimeLineControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, OnLayoutChanged));

        /// <summary>
        /// Milliseconds a drag moves or stretches an item by, in whole steps.
        /// </summary>
        public static readonly DependencyProperty AnchorStepProperty = DependencyProperty.Register("AnchorStep",
            typeof(int), typeof(TimeLineControl), new PropertyMetadata(100));

        /// <summary>
        /// Raised once when a drag ends with the item's StartTime or EndTime changed.
        /// </summary>
        public static readonly RoutedEvent ItemDraggedEvent = EventManager.RegisterRoutedEvent("ItemDragged",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimeLineControl));

        /// <summary>
        /// Pixels from an item's edge within which a press stretches that end.
        /// </summary>
        private const double EdgeSize = 4;

        private ITimeLineDataItem _dragItem;
        private TimeLineAction _dragAction;
        private double _dragX;
        private DateTime _dragStart, _dragEnd;

        private readonly List<INotifyPropertyChanged> _watched = new List<INotifyPropertyChanged>();
        private INotifyCollectionChanged _collection;

        public TimeLineControl()
        {
            Background = Brushes.Transparent;
        }

        public event RoutedEventHandler ItemDragged
        {
            add { AddHandler(ItemDraggedEvent, value); }
            remove { RemoveHandler(ItemDraggedEvent, value); }
        }

        public IEnumerable Items
        {
            get { return (IEnumerable)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public double UnitSize
        {
            get { return (double)GetValue(UnitSizeProperty); }
            set { SetValue(UnitSizeProperty, value); }
        }

        public DateTime? Start
        {
            get { return (DateTime?)GetValue(StartProperty); }
            set { SetValue(StartProperty, value); }
        }

        public int AnchorStep
        {
            get { return (int)GetValue(AnchorStepProperty); }
            set { SetValue(AnchorStepProperty, value); }
        }

        private static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimeLineControl)d).UpdateWidth();
        }

        /// <summary>
        /// Keeps Width at the end of the last item, or MinWidth when that is larger, so a scroll
        /// area around the line grows with it.
        /// </summary>
        private void UpdateWidth()
        {
            double end = Children.Cast<UIElement>().Select(c => ItemRect(c, 0).Right).DefaultIfEmpty(0).Max();
            Width = Math.Max(MinWidth, end);
        }

        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TimeLineControl)d;
            if (control._collection != null) control._collection.CollectionChanged -= control.Items_CollectionChanged;
            control._collection = control.Items as INotifyCollectionChanged;
            if (control._collection != null) control._collection.CollectionChanged += control.Items_CollectionChanged;
            control.Rebuild();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InvalidateMeasure();
            UpdateWidth();
        }

        /// <summary>
        /// Makes one presenter per item, in the items' order.
        /// </summary>
        private void Rebuild()
        {
            _watched.ForEach(i => i.PropertyChanged -= Item_PropertyChanged);
            _watched.Clear();
            Children.Clear();
            if (Items == null) return;
            foreach (var item in Items.OfType<ITimeLineDataItem>())
            {
                var presenter = new ContentPresenter { Content = item, ContentTemplate = ItemTemplate, DataContext = item };
                Children.Add(presenter);
                var notifying = item as INotifyPropertyChanged;
                if (notifying != null)
                {
                    notifying.PropertyChanged += Item_PropertyChanged;
                    _watched.Add(notifying);
                }
            }
            UpdateWidth();
        }

        /// <summary>
        /// Pixels from the left edge for a time; an unset time counts as Start.
        /// </summary>
        private double ToPixels(DateTime? time)
        {
            if (time == null || Start == null) return 0;
            return (time.Value - Start.Value).TotalSeconds * UnitSize;
        }

        private Rect ItemRect(UIElement child, double height)
        {
            var item = (ITimeLineDataItem)((ContentPresenter)child).Content;
            double left = ToPixels(item.StartTime);
            return new Rect(left, 0, Math.Max(0, ToPixels(item.EndTime) - left), height);
        }

        /// <summary>
        /// The wanted width reaches the end of the last item.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0, height = 0;
            foreach (UIElement child in Children)
            {
                Rect rect = ItemRect(child, availableSize.Height);
                child.Measure(rect.Size);
                width = Math.Max(width, rect.Right);
                height = Math.Max(height, child.DesiredSize.Height);
            }
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in Children)
            {
                child.Arrange(ItemRect(child, finalSize.Height));
            }
            return finalSize;
        }

        /// <summary>
        /// A press near an item's left or right edge stretches that end; elsewhere on the item it
        /// moves the whole item.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            double x = e.GetPosition(this).X;
            foreach (UIElement child in Children)
            {
                Rect rect = ItemRect(child, 0);
                var item = (ITimeLineDataItem)((ContentPresenter)child).Content;
                if (x < rect.Left || x > rect.Right || item.StartTime == null || item.EndTime == null) continue;
                _dragAction = x - rect.Left <= EdgeSize ? TimeLineAction.StretchStart
                    : rect.Right - x <= EdgeSize ? TimeLineAction.StretchEnd : TimeLineAction.Move;
                _dragItem = item;
                _dragX = x;
                _dragStart = item.StartTime.Value;
                _dragEnd = item.EndTime.Value;
                CaptureMouse();
                return;
            }
        }

        /// <summary>
        /// The mouse's travel since the press, in whole anchor steps, is applied to the item's
        /// times as they were at the press; the item keeps one step of length (or its own, when
        /// shorter) and stays between the end of the item before it (or Start) and the start of
        /// the item after it.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragItem == null || !IsMouseCaptured || AnchorStep <= 0 || UnitSize <= 0) return;
            TimeSpan step = TimeSpan.FromMilliseconds(AnchorStep);
            double steps = Math.Round((e.GetPosition(this).X - _dragX) / UnitSize * 1000 / AnchorStep);
            TimeSpan delta = TimeSpan.FromMilliseconds(steps * AnchorStep);

            var items = Items.OfType<ITimeLineDataItem>().ToList();
            int index = items.IndexOf(_dragItem);
            DateTime lower = (index > 0 ? items[index - 1].EndTime : Start) ?? DateTime.MinValue;
            DateTime upper = (index < items.Count - 1 ? items[index + 1].StartTime : null) ?? DateTime.MaxValue;

            // Each end moved by delta, stopped at the neighbour it moves towards.
            DateTime start = delta < TimeSpan.Zero && _dragStart - lower < -delta ? lower : _dragStart + delta;
            DateTime end = delta > TimeSpan.Zero && upper - _dragEnd < delta ? upper : _dragEnd + delta;
            TimeSpan length = _dragEnd - _dragStart;
            TimeSpan minimum = length < step ? length : step;
            switch (_dragAction)
            {
                case TimeLineAction.Move:
                    if (delta > TimeSpan.Zero) start = end - length;
                    else end = start + length;
                    break;
                case TimeLineAction.StretchStart:
                    end = _dragEnd;
                    if (end - start < minimum) start = end - minimum;
                    break;
                case TimeLineAction.StretchEnd:
                    start = _dragStart;
                    if (end - start < minimum) end = start + minimum;
                    break;
            }
            if (_dragItem.StartTime != start) _dragItem.StartTime = start;
            if (_dragItem.EndTime != end) _dragItem.EndTime = end;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_dragItem != null) ReleaseMouseCapture();
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            ITimeLineDataItem item = _dragItem;
            _dragItem = null;
            if (item != null && (item.StartTime != _dragStart || item.EndTime != _dragEnd))
                RaiseEvent(new RoutedEventArgs(ItemDraggedEvent, this));
        }
    }
}
