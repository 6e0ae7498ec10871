using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common.Controls
{
    /// <summary>
    /// Shows one line's ITimeLineDataItem items side by side in time: an item starts
    /// (StartTime - Start) seconds times UnitSize pixels from the left and is (EndTime -
    /// StartTime) seconds times UnitSize pixels wide. Each item is shown by ItemTemplate in a
    /// ContentPresenter whose DataContext is the item, so a hit test finds the item; the empty
    /// parts of the line keep the control's own DataContext.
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
            typeof(double), typeof(TimeLineControl), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The time at the control's left edge.
        /// </summary>
        public static readonly DependencyProperty StartProperty = DependencyProperty.Register("Start",
            typeof(DateTime?), typeof(TimeLineControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));

        private readonly List<INotifyPropertyChanged> _watched = new List<INotifyPropertyChanged>();
        private INotifyCollectionChanged _collection;

        public TimeLineControl()
        {
            Background = Brushes.Transparent;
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
    }
}
