/*
 * A stepper view where taps on the plus and minus images move the bindable float Value by
 * Increment, stopping at Maximum or Minimum. Value binds two-way, so each tap writes back to the
 * bound source at once, while OnValueChanged is handed to a per-instance DebounceDispatcher with a
 * 500 interval. OnPropertyChanged redraws the view whenever a bindable property changes: the label
 * text for Value, Suffix and FormatString, the stack layout for Orientation, and the colours and
 * opacity for IsModifiable.
 */
using System;
using System.Globalization;
using alraBex.Helpers;
using Xamarin.Forms;


namespace alraBex.Controls
{
    public partial class tNumericUpDownControl : ContentView
    {
        /// <summary>
        /// Receives Value as read when the debounced callback runs, not as it was at the tap.
        /// </summary>
        public delegate void ValueChangedCallback(float newValue);

        public static readonly BindableProperty SuffixProperty = BindableProperty.Create(nameof(Suffix), typeof(string), typeof(tNumericUpDownControl), null, BindingMode.OneWay);

        public static readonly BindableProperty FormatStringProperty = BindableProperty.Create(nameof(FormatString), typeof(string), typeof(tNumericUpDownControl), "N1", BindingMode.OneWay);

        /// <summary>
        /// TwoWay, so a tap's new Value reaches the bound source without waiting for the debounced
        /// event.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(float), typeof(tNumericUpDownControl), 0f, BindingMode.TwoWay);

        public static readonly BindableProperty IncrementProperty = BindableProperty.Create(nameof(Increment), typeof(float), typeof(tNumericUpDownControl), 1f, BindingMode.OneWay);

        /// <summary>
        /// Minimum and Maximum both default to 1, so with the default Value 0 a plus tap gives 1
        /// and a minus tap does nothing.
        /// </summary>
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(float), typeof(tNumericUpDownControl), 1f, BindingMode.OneWay);

        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(float), typeof(tNumericUpDownControl), 1f, BindingMode.OneWay);

        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(string), typeof(tNumericUpDownControl), null, BindingMode.OneWay);

        /// <summary>
        /// Defaults to true, so taps are accepted unless a caller sets it false.
        /// </summary>
        public static readonly BindableProperty IsModifiableProperty = BindableProperty.Create(nameof(IsModifiable), typeof(bool), typeof(tNumericUpDownControl), true, BindingMode.OneWay);
        public event ValueChangedCallback OnValueChanged;

        /// <summary>
        /// One dispatcher per control, so successive taps on either image share it.
        /// </summary>
        private readonly DebounceDispatcher _dispatcher = new DebounceDispatcher();

        public tNumericUpDownControl()
        {
            InitializeComponent();

            // A null Suffix concatenates as an empty string, so the default state shows "0".
            lblValue.Text = Value.ToString() + Suffix;
        }

        void Handle_Tapped(object sender, System.EventArgs e)
        {
            // Returns before any change or notification when modification is off.
            if (!IsModifiable) return;
            // Any sender other than imgPlus is treated as the minus image.
            if (sender == imgPlus)
            {
                // A step that would pass Maximum stops at it; with Maximum 10, Increment 3 and
                // Value 9, a tap gives 10.
                if (Value >= Maximum) return;
                // Setting Value raises OnPropertyChanged for ValueProperty, which refreshes the
                // label before the debounced event.
                Value = Math.Min(Value + Increment, Maximum);
            }

            else
            {
                // The same holds for Minimum: a step stops at it.
                if (Value <= Minimum) return;
                // With Minimum 0, Increment 0.5 and Value 0.3, a tap gives 0, which the label then
                // shows as OFF.
                Value = Math.Max(Value - Increment, Minimum);
            }

            // Taps that hit an early return never reach this call, so a tap at a limit raises
            // nothing.
            _dispatcher.Debounce(500, o =>
            {
                // The null-conditional call lets the control run with no subscribers.
                OnValueChanged?.Invoke(Value);
            });
        }

        /// <summary>
        /// Appended after the formatted value; null by default.
        /// </summary>
        public string Suffix
        {  
            get { return (string)GetValue(SuffixProperty); }
            set { SetValue(SuffixProperty, value); }
        }


        /// <summary>
        /// Used with the invariant culture; with the default "N1", 2.5 shows as "2.5" and 1234 as
        /// "1,234.0".
        /// </summary>
        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }


        public float Value
        {
            get { return (float)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public float Increment
        {
            get { return (float)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public float Minimum
        {
            get { return (float)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public float Maximum
        {
            get { return (float)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Only the exact string "Vertical" changes the layout; any other value sets a horizontal
        /// stack.
        /// </summary>
        public string Orientation
        {
            get { return (string)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public bool IsModifiable
        {
            get { return (bool)GetValue(IsModifiableProperty); }
            set { SetValue(IsModifiableProperty, value); }
        }

        /// <summary>
        /// Runs for every property change, including inherited ones, so each branch checks the name
        /// first.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only these three properties affect the label text.
            if (propertyName == SuffixProperty.PropertyName || propertyName == ValueProperty.PropertyName || propertyName == FormatStringProperty.PropertyName)
            {
                // Exactly zero shows OFF with no suffix, and float.MaxValue shows a single space.
                if (Value == 0)
                    lblValue.Text = "OFF";
                else
                    lblValue.Text = Value == float.MaxValue ? " " : (Value.ToString(FormatString, CultureInfo.InvariantCulture) + Suffix);
            }


            else if (propertyName == OrientationProperty.PropertyName)
            {
                if (Orientation == "Vertical")
                {
                    stackMain.Orientation = StackOrientation.Vertical;
                    // Removing the first two children and re-adding them in reverse order swaps
                    // them; the stack needs at least two children.
                    var firstChild = stackMain.Children[0];
                    var secondChild = stackMain.Children[1];
                    stackMain.Children.Remove(firstChild);
                    stackMain.Children.Remove(secondChild);
                    stackMain.Children.Add(secondChild);
                    stackMain.Children.Add(firstChild);
                    lblValue.FontSize = 30;
                    lblValue.Margin = new Thickness(0, -8, 0, 0);
                    imgMinus.Margin = new Thickness(0, -8, 0, 0);
                    lblValue.WidthRequest = 0;

                }

                else
                {
                    // Only the orientation is set here; child order, font size and margins are
                    // left as they are.
                    stackMain.Orientation = StackOrientation.Horizontal;
                }

            }

            else if (propertyName == IsModifiableProperty.PropertyName)
            {
                if (IsModifiable)
                {
                    lblValue.TextColor = Color.Default;                    
                    imgMinus.Opacity = 1;
                    imgPlus.Opacity = 1;
                }                               
                else
                {
                    // When not modifiable, the plus image becomes fully transparent while the
                    // minus image stays faintly visible.
                    lblValue.TextColor = Color.DimGray;
                    imgMinus.Opacity = 0.1;
                    imgPlus.Opacity = 0;
                }
            }
        }

    }
}
