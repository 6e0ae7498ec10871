// Stand-in for the Toolkit library's DoubleUpDown, which no registry here serves: a text box
// holding a number, stepped by one with its buttons or the Up/Down keys.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Toolkit
{
    /// <summary>
    /// A numeric box. Value is null while the text is empty and never goes below Minimum.
    /// </summary>
    public class DoubleUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double?), typeof(DoubleUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(DoubleUpDown),
            new PropertyMetadata(double.MinValue, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>),
            typeof(DoubleUpDown));

        private readonly TextBox _text = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        /// <summary>
        /// Set while the text and the value follow each other, so neither rewrites the other.
        /// </summary>
        private bool _following;

        public DoubleUpDown()
        {
            RepeatButton up = new RepeatButton { Content = "\u25B2", FontSize = 6, Width = 16 };
            RepeatButton down = new RepeatButton { Content = "\u25BC", FontSize = 6, Width = 16 };
            up.Click += (s, e) => Step(1);
            down.Click += (s, e) => Step(-1);
            Grid.SetColumn(up, 1);
            Grid.SetColumn(down, 1);
            Grid.SetRow(down, 1);
            Grid.SetRowSpan(_text, 2);

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.Children.Add(_text);
            grid.Children.Add(up);
            grid.Children.Add(down);
            Content = grid;

            _text.TextChanged += text_TextChanged;
            _text.LostKeyboardFocus += (s, e) => Commit();
            _text.PreviewKeyDown += text_PreviewKeyDown;

            // Focus() on the box lands in its text.
            Focusable = true;
            IsTabStop = false;
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
            {
                _text.Focus();
            }
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            double? number = (double?)value;
            double minimum = ((DoubleUpDown)d).Minimum;
            return number < minimum ? minimum : number;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DoubleUpDown box = (DoubleUpDown)d;
            if (!box._following) box.ShowValue();
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private void ShowValue()
        {
            _following = true;
            _text.Text = Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : "";
            _following = false;
        }

        /// <summary>
        /// The value follows the text as it is typed; text that is no number, or none, leaves the
        /// last value, and the text stays as typed.
        /// </summary>
        private void text_TextChanged(object sender, TextChangedEventArgs e)
        {
            double number;
            if (_following || !double.TryParse(_text.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number)) return;
            _following = true;
            SetCurrentValue(ValueProperty, number);
            _following = false;
        }

        /// <summary>
        /// Takes the typed text as the value; text that is no number gives way to the value again.
        /// </summary>
        private void Commit()
        {
            double number;
            if (_text.Text.Trim().Length == 0)
            {
                SetCurrentValue(ValueProperty, null);
            }
            else if (double.TryParse(_text.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
            {
                SetCurrentValue(ValueProperty, number);
            }
            ShowValue();
        }

        private void Step(double delta)
        {
            Commit();
            SetCurrentValue(ValueProperty, (Value ?? 0) + delta);
        }

        private void text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    Step(1);
                    e.Handled = true;
                    break;
                case Key.Down:
                    Step(-1);
                    e.Handled = true;
                    break;
                case Key.Enter:
                    Commit();
                    break;
            }
        }
    }
}
