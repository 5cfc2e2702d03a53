// Stand-in for Syncfusion SfButton / SfSwitch (Syncfusion.Buttons.XForms, package not served here): own code, not the vendor's.
// SfButton shows its Content and raises Clicked when tapped; SfSwitch shows an XF Switch whose toggling writes IsOn.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum VisualType { Default, Cupertino, Material }

    public class SfButton : ContentView
    {
        public SfButton()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Clicked?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tap);
        }

        public event EventHandler Clicked;
    }

    public class SfSwitch : ContentView
    {
        public static readonly BindableProperty IsOnProperty = BindableProperty.Create(nameof(IsOn), typeof(bool?), typeof(SfSwitch), (bool?)false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfSwitch)b).toggle.IsToggled = (n as bool?) == true);

        readonly Switch toggle = new Switch();

        public SfSwitch()
        {
            toggle.Toggled += (s, e) => { if (IsOn != e.Value) IsOn = e.Value; };
            Content = toggle;
        }

        public bool? IsOn { get => (bool?)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }
        public VisualType VisualType { get; set; }
    }
}
