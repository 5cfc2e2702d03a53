// Stand-in for Syncfusion SfNumericUpDown (package not served here): own code, not the vendor's.
// A "-" Button, a Label with Value rounded to MaximumDecimalDigits, and a "+" Button (placed per SpinButtonAlignment).
// The buttons step Value (kept a boxed double) by StepValue, clamped to Minimum/Maximum.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    public enum SpinButtonAlignment { Left, Right, Both }

    public class SfNumericUpDown : ContentView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericUpDown), 0d, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfNumericUpDown)b).ShowValue());
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfNumericUpDown), double.MinValue);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfNumericUpDown), double.MaxValue);
        public static readonly BindableProperty StepValueProperty = BindableProperty.Create(nameof(StepValue), typeof(double), typeof(SfNumericUpDown), 1d);
        public static readonly BindableProperty MaximumDecimalDigitsProperty = BindableProperty.Create(nameof(MaximumDecimalDigits), typeof(int), typeof(SfNumericUpDown), 2,
            propertyChanged: (b, o, n) => ((SfNumericUpDown)b).ShowValue());

        readonly Label label = new Label { VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
        readonly Button minus = new Button { Text = "-" };
        readonly Button plus = new Button { Text = "+" };
        readonly StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal };
        SpinButtonAlignment alignment = SpinButtonAlignment.Right;

        public SfNumericUpDown()
        {
            minus.Clicked += (s, e) => Step(-StepValue);
            plus.Clicked += (s, e) => Step(StepValue);
            Arrange();
            ShowValue();
            Content = row;
        }

        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double StepValue { get => (double)GetValue(StepValueProperty); set => SetValue(StepValueProperty, value); }
        public int MaximumDecimalDigits { get => (int)GetValue(MaximumDecimalDigitsProperty); set => SetValue(MaximumDecimalDigitsProperty, value); }
        public TextAlignment TextAlignment { get => label.HorizontalTextAlignment; set => label.HorizontalTextAlignment = value; }
        /// <summary>
        /// IsEditable is only stored and changes nothing, since the value always shows in a Label
        /// that cannot be typed into; in Syncfusion's control it decides whether the user may type
        /// a value.
        /// </summary>
        public bool IsEditable { get; set; }
        public double FontSize { get => label.FontSize; set => label.FontSize = value; }
        public FontAttributes FontAttribute { get => label.FontAttributes; set => label.FontAttributes = value; }

        public SpinButtonAlignment SpinButtonAlignment
        {
            get => alignment;
            set { alignment = value; Arrange(); }
        }

        double Current => Value == null ? 0 : Convert.ToDouble(Value);

        int Digits => Math.Max(0, Math.Min(15, MaximumDecimalDigits));

        void Step(double delta) => Value = Math.Round(Math.Min(Maximum, Math.Max(Minimum, Current + delta)), Digits);

        void ShowValue() => label.Text = Math.Round(Current, Digits).ToString();

        void Arrange()
        {
            row.Children.Clear();
            if (alignment == SpinButtonAlignment.Left) { row.Children.Add(minus); row.Children.Add(plus); row.Children.Add(label); }
            else if (alignment == SpinButtonAlignment.Right) { row.Children.Add(label); row.Children.Add(minus); row.Children.Add(plus); }
            else { row.Children.Add(minus); row.Children.Add(label); row.Children.Add(plus); }
        }
    }
}
