/*
 * Builds the tabbed screen for Voltic hardware. A valid device gets a details tab, shown first,
 * and the page is bound to the device. The statistics, sensor-data and parameters tabs follow for
 * every device.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using alraBex.ViewModels;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTabbedPageVoltic : TabbedPage
    {
        public DeviceTabbedPageVoltic(UserDevice userDevice, bool validUserDevice = true)
        {

            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                UnselectedTabColor = Color.White;
            }

            if (validUserDevice)
            {
                BindingContext = userDevice;
                var deviceDetailsPage = new UserDeviceDetailsVoltic()
                {
                    BindingContext = userDevice,
                };

                Children.Add(deviceDetailsPage);

                CurrentPage = deviceDetailsPage;
            }

            Children.Add(new StatisticsVoltic(userDevice.DeviceId));

            // As on the generic page, the sensor page gets true only for a device that is not
            // valid.
            Children.Add(new SensorDataPage(userDevice.DeviceId, !validUserDevice));
            // Unlike the generic page, this adds parameters with no role check, passing true as
            // the last argument.
            Children.Add(new ParametersList(userDevice.DeviceId,false,"",true));
        }
    }
}
