// Stand-in for Syncfusion SfBusyIndicator (package not served here): own code, not the vendor's.
// No animation: a "Loading..." Label is shown while IsBusy.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    public enum AnimationTypes { Ball, SingleCircle, DoubleCircle }

    public class SfBusyIndicator : ContentView
    {
        /// <summary>
        /// AnimationType, ViewBoxWidth and ViewBoxHeight are only stored here. They neither choose
        /// an animation nor size the indicator, as they do in Syncfusion.
        /// </summary>
        public static readonly BindableProperty AnimationTypeProperty = BindableProperty.Create(nameof(AnimationType), typeof(AnimationTypes), typeof(SfBusyIndicator), AnimationTypes.Ball);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator), false, propertyChanged: (b, o, n) => ((SfBusyIndicator)b).label.IsVisible = (bool)n);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfBusyIndicator), Color.Default, propertyChanged: (b, o, n) => ((SfBusyIndicator)b).label.TextColor = (Color)n);
        public static readonly BindableProperty ViewBoxWidthProperty = BindableProperty.Create(nameof(ViewBoxWidth), typeof(double), typeof(SfBusyIndicator), 0d);
        public static readonly BindableProperty ViewBoxHeightProperty = BindableProperty.Create(nameof(ViewBoxHeight), typeof(double), typeof(SfBusyIndicator), 0d);

        readonly Label label = new Label { Text = "Loading...", IsVisible = false, HorizontalOptions = LayoutOptions.Center };

        public SfBusyIndicator() => Content = label;

        public AnimationTypes AnimationType { get => (AnimationTypes)GetValue(AnimationTypeProperty); set => SetValue(AnimationTypeProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double ViewBoxWidth { get => (double)GetValue(ViewBoxWidthProperty); set => SetValue(ViewBoxWidthProperty, value); }
        public double ViewBoxHeight { get => (double)GetValue(ViewBoxHeightProperty); set => SetValue(ViewBoxHeightProperty, value); }
    }
}
