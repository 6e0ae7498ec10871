/*
 * A WPF control that draws a wedge-shaped slider and keeps an integer Value within MinValue and
 * MaxValue. A mouse press on the canvas sets Coordinate from the click's X position, and
 * Coordinate converts that pixel offset to Value. Each Value change raises PropertyChanged for
 * PolyPoints, so the fill polygon bound in the XAML is redrawn. Both polygon strings are built
 * from Width and Height, not from the laid-out size.
 */
using System.ComponentModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Common.Controls
{
    /// <summary>
    /// Interaction logic for TriangleSlider.xaml
    /// </summary>
    public partial class TriangleSlider : UserControl, INotifyPropertyChanged
    {
        public TriangleSlider()
        {
            InitializeComponent();
            // Pointing DataContext at the control itself lets the XAML bindings reach these
            // properties. It replaces any DataContext inherited from the parent.
            this.DataContext = this;
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 指定坐标位置
        /// </summary>
        public double Coordinate
        {
            get
            {
                // Scales Value by pixels per unit. With Width 110, Height 10 and range 0 to 10, a
                // Value of 5 gives 50.
                return Value * ((Width - Height) / (MaxValue - MinValue));
            }
            set
            {
                // A position below MinValue is ignored: Value is not changed and no notification
                // is raised.
                if (value < MinValue) return;
                // Maps a pixel position to a value over a track Width - Height long. Example:
                // Width 110, Height 10, range 0 to 10 gives 10 px per unit, so a click at X 47
                // gives Round(4.7) = 5. Math.Round rounds halves to even, so 4.5 becomes 4. An X
                // past the track's end gives MaxValue.
                Value = Math.Min(MaxValue, (int)Math.Round((MaxValue - MinValue) * (value / (this.Width - this.Height))));
                RaisePropertyChanged("Coordinate");
            }
        }

        /// <summary>
        /// OnValueChanged also runs when Value is changed through SetValue or a binding rather than
        /// this setter, so PolyPoints is still refreshed.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(int), typeof(TriangleSlider), new UIPropertyMetadata(0, OnValueChanged));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
                RaisePropertyChanged("Value");
                // The shape depends on Value, so PolyPoints is notified here as well.
                RaisePropertyChanged("PolyPoints");
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TriangleSlider).RaisePropertyChanged("PolyPoints");
        }

        public double HalfHeight
        {
            get
            {
                return Height / 2;
            }
        }

        public string BgPolyPoints
        {
            get
            {
                // A full-width track shape whose right edge spans 44% to 56% of the height. With
                // Width 110 and Height 10 the result is "0,0 110,4 110,5 0,10 0,0".
                return string.Format("0,0 {0},{1} {0},{3} 0,{2} 0,0", Width, (int)(Height * 0.44), Height, (int)(Height * 0.56));
            }
        }

        public string PolyPoints
        {
            get
            {
                // Same shape as the track, but the right edge sits at Coordinate truncated to an
                // int, so the fill grows with Value.
                return string.Format("0,0 {0},{1} {0},{3} 0,{2} 0,0", (int)Coordinate, (int)(Height * 0.44), Height, (int)(Height * 0.56));
            }
        }

        public static readonly DependencyProperty MaxValueProperty =
        DependencyProperty.Register("MaxValue", typeof(int), typeof(TriangleSlider), new UIPropertyMetadata(10, OnMaxValueChanged));

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set
            {
                SetValue(MaxValueProperty, value);
                RaisePropertyChanged("MaxValue");
            }
        }

        private static void OnMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty MinValueProperty =
        DependencyProperty.Register("MinValue", typeof(int), typeof(TriangleSlider), new UIPropertyMetadata(0, OnMinValueChanged));

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set
            {
                SetValue(MinValueProperty, value);
                RaisePropertyChanged("MinValue");
            }
        }

        private static void OnMinValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// In the code shown, Step is only stored and announced; the click mapping does not use it.
        /// </summary>
        public static readonly DependencyProperty StepProperty =
        DependencyProperty.Register("Step", typeof(int), typeof(TriangleSlider), new UIPropertyMetadata(1, OnStepChanged));

        public int Step
        {
            get { return (int)GetValue(StepProperty); }
            set
            {
                SetValue(StepProperty, value);
                RaisePropertyChanged("Step");
            }
        }

        private static void OnStepChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The position is taken relative to the canvas that raised the event, and only X is
            // used. Any mouse button triggers it.
            Coordinate = e.GetPosition(sender as IInputElement).X;
        }

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
    }
}
