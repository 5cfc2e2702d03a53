/*
 * Code-behind for a compiled XAML page that starts its tcTemperature control in Clean mode with
 * logic power on.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestPage : ContentPage
    {
        public TestPage()
        {
            InitializeComponent();

            // Set only after InitializeComponent, which builds the XAML-named controls, including
            // tcTemperature.
            tcTemperature.OperationMode = Helpers.StateEnum.Clean;
            tcTemperature.LogicPower = Helpers.LogicPowerEnum.on;
        }
    }
}
