// Stand-in for Syncfusion SfTextInputLayout (Syncfusion.Core.XForms, package not served here): own code, not the vendor's.
// Shows a Label with the Hint, a row with LeadingView, InputView (the app's Entry or Picker) and, when
// EnablePasswordVisibilityToggle is set, a "show"/"hide" Button that flips the Entry's IsPassword; then a HelperText Label.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType { Filled, Outlined, None }

    [ContentProperty("InputView")]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty InputViewProperty = BindableProperty.Create(nameof(InputView), typeof(View), typeof(SfTextInputLayout), null, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).BuildRow());
        public static readonly BindableProperty LeadingViewProperty = BindableProperty.Create(nameof(LeadingView), typeof(View), typeof(SfTextInputLayout), null, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).BuildRow());
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout), null, propertyChanged: (b, o, n) => Show(((SfTextInputLayout)b).hint, (string)n));
        public static readonly BindableProperty HelperTextProperty = BindableProperty.Create(nameof(HelperText), typeof(string), typeof(SfTextInputLayout), null, propertyChanged: (b, o, n) => Show(((SfTextInputLayout)b).helper, (string)n));
        /// <summary>
        /// ContainerType, FocusedColor, OutlineCornerRadius and IsHintAlwaysFloated are only stored
        /// here and change nothing on screen. Syncfusion draws the filled or outlined container,
        /// the focus color, the corner radius and the floating hint from them.
        /// </summary>
        public static readonly BindableProperty ContainerTypeProperty = BindableProperty.Create(nameof(ContainerType), typeof(ContainerType), typeof(SfTextInputLayout), ContainerType.Filled);
        public static readonly BindableProperty FocusedColorProperty = BindableProperty.Create(nameof(FocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);
        public static readonly BindableProperty OutlineCornerRadiusProperty = BindableProperty.Create(nameof(OutlineCornerRadius), typeof(double), typeof(SfTextInputLayout), 0d);

        readonly Label hint = new Label { IsVisible = false, FontSize = 12 };
        readonly Label helper = new Label { IsVisible = false, FontSize = 12 };
        readonly StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly Button toggle = new Button { Text = "show" };
        bool enableToggle;

        public SfTextInputLayout()
        {
            toggle.Clicked += (s, e) =>
            {
                if (InputView is Entry entry)
                {
                    entry.IsPassword = !entry.IsPassword;
                    toggle.Text = entry.IsPassword ? "show" : "hide";
                }
            };
            Content = new StackLayout { Spacing = 0, Children = { hint, row, helper } };
        }

        public View InputView { get => (View)GetValue(InputViewProperty); set => SetValue(InputViewProperty, value); }
        public View LeadingView { get => (View)GetValue(LeadingViewProperty); set => SetValue(LeadingViewProperty, value); }
        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
        public string HelperText { get => (string)GetValue(HelperTextProperty); set => SetValue(HelperTextProperty, value); }
        public ContainerType ContainerType { get => (ContainerType)GetValue(ContainerTypeProperty); set => SetValue(ContainerTypeProperty, value); }
        public Color FocusedColor { get => (Color)GetValue(FocusedColorProperty); set => SetValue(FocusedColorProperty, value); }
        public double OutlineCornerRadius { get => (double)GetValue(OutlineCornerRadiusProperty); set => SetValue(OutlineCornerRadiusProperty, value); }
        public bool IsHintAlwaysFloated { get; set; }

        public bool EnablePasswordVisibilityToggle
        {
            get => enableToggle;
            set { enableToggle = value; BuildRow(); }
        }

        static void Show(Label label, string text)
        {
            label.Text = text;
            label.IsVisible = !string.IsNullOrEmpty(text);
        }

        void BuildRow()
        {
            row.Children.Clear();
            if (LeadingView != null) row.Children.Add(LeadingView);
            if (InputView != null) row.Children.Add(InputView);
            if (enableToggle && InputView is Entry entry)
            {
                toggle.Text = entry.IsPassword ? "show" : "hide";
                row.Children.Add(toggle);
            }
        }
    }
}
