/*
 * Builds the tabbed screen for one user device, with a static factory that picks the Voltic layout
 * by hardware type and otherwise builds this generic page. The constructor adds tabs in a fixed
 * order. The validUserDevice flag decides which tabs appear and where the page opens: details,
 * then sensor data, optional statistics, events, then timer or parameters.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using alraBex.ViewModels;
using alraBex.Helpers;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTabbedPage : TabbedPage
    {
        public static TabbedPage GetDevicePage(UserDevice userDevice, bool validUserDevice = true)
        {
            // Only hwVoltic hardware gets the separate page; every other HWType uses this class.
            if (userDevice.DeviceHWType == HWType.hwVoltic)
                return new DeviceTabbedPageVoltic(userDevice, validUserDevice);
            else
                return new DeviceTabbedPage(userDevice, validUserDevice);
        }

        public DeviceTabbedPage(UserDevice userDevice, bool validUserDevice = true)
        {

            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                UnselectedTabColor = Color.White;
            }

            if (validUserDevice)
            {
                var deviceDetailsPage = new UserDeviceDetails()
                {
                    BindingContext = userDevice,
                };

                Children.Add(deviceDetailsPage);

                // Room is the default temperature type, switched to Heater when the
                // current-temperature reading is not enabled.
                userDevice.TemperatureType = TemperatureTypeEnum.Room;
                if (!userDevice.TempretureCurrentEnabled)
                {
                    userDevice.TemperatureType = TemperatureTypeEnum.Heater;
                }

                CurrentPage = deviceDetailsPage;
            }

            // The inverted flag means the sensor page gets true for a device that is not valid.
            Children.Add(new SensorDataPage(userDevice.DeviceId,!validUserDevice));

            if (userDevice.IsStatsHistoryEnabled)
            {
                Children.Add(new StatisticsSollaVio(userDevice.DeviceId));
            }

            Children.Add(new EventsList(userDevice.DeviceId));

            if (validUserDevice)
            {
                BindingContext = userDevice;
                Children.Add(new WeeklyTimerPage(userDevice.DeviceId));
            }

            // The parameters tab is offered only for devices that are not valid, and only to users
            // whose roles include ADMIN or SERVICETECHNICIAN.
            if (!validUserDevice && (Settings.UserRoles.Contains("ADMIN") || Settings.UserRoles.Contains("SERVICETECHNICIAN")))
            {
                Children.Add(new ParametersList(userDevice.DeviceId, false, "", false));
            }
        }
    }
}
