/*
 * Shows one UserDevice taken from the page's BindingContext and turns control events and taps into
 * server requests. The constructor connects the temperature and power controls to handlers that
 * read the current device when the event fires and start fire-and-forget setters. Each setter
 * creates an ApiServices, sends the stored access token and passes ErrorHandler a failure message.
 * Tapping the mode image builds a popup that offers every heating mode except the current one.
 * Choosing a mode sends it to the server and also writes it into the local model. OnAppearing asks
 * the device to retrieve its roles, and OnDisappearing clears its reconnecting flag.
 */
using FFImageLoading.Forms;
using System;
using System.Threading.Tasks;
using alraBex.Controls;
using alraBex.Helpers;
using alraBex.Resx;
using alraBex.Services;
using alraBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserDeviceDetails : ContentPage
    {
        public UserDeviceDetails()
        {
            InitializeComponent();
            // A sample device is assigned only when the XAML designer hosts the page, so the
            // previewer has values to bind; at run time BindingContext is left as it is.
            if (DesignMode.IsDesignModeEnabled)
            {
                this.BindingContext = new UserDevice()
                {
                    PowerCurrent = 3,                    
                    ExThEnabled = true,
                    ConnectionStateString = "online",
                };
            }

            // These handlers never capture a device; each one reads BindingContext when its event
            // fires, so a context assigned after construction is still used.
            tcTemperature.OnLogicPowerChanged += TcTemperature_OnLogicPowerChanged;
            tcTemperature.OnSetTemperatureChanged += TcTemperature_OnSetTemperatureChanged;
            udPowerSet.OnValueChanged += UdPowerSet_OnValueChanged;            
        }

        #region OVERRIDE

        /// <summary>
        /// The null-conditional call skips RetrieveRoles when BindingContext is null or is not a
        /// UserDevice. It runs on every appearance, including a return from a pushed page.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            var userDevice = this.BindingContext as UserDevice;
            userDevice?.RetrieveRoles();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var userDevice = this.BindingContext as UserDevice;
            // When the page is covered or popped, IsReconnecting is reset to false so the flag
            // does not stay set after the page is no longer visible.
            if (userDevice != null)
                userDevice.IsReconnecting = false;
        }

        #endregion OVERRIDE

        #region EVENTS
        
        /// <summary>
        /// This tap handler and the next two change only the local TemperatureType and send nothing
        /// to the server. The selected type is used later by TcTemperature_OnSetTemperatureChanged,
        /// unless the device is SetTempLegacy.
        /// </summary>
        void TemperatureTypeWater_Tapped(object sender, EventArgs e)
        {
            var userDevice = GetCurrentUserDevice();
            if (userDevice != null)
                userDevice.TemperatureType = TemperatureTypeEnum.Water;
        }

        void TemperatureTypeHome_Tapped(object sender, EventArgs e)
        {
            var userDevice = GetCurrentUserDevice();
            if (userDevice != null)            
                userDevice.TemperatureType = TemperatureTypeEnum.Room;            
        }

        void TemperatureTypeHeater_Tapped(object sender, EventArgs e)
        {
            var userDevice = GetCurrentUserDevice();
            if (userDevice != null)
                userDevice.TemperatureType = TemperatureTypeEnum.Heater;
        }

        void ImgMode_Tapped(object sender, EventArgs e)
        {
            var userDevice = GetCurrentUserDevice();
            if (userDevice == null)
                return;

            // The mode popup opens only when the water temperature entry reports isTempEnabled;
            // otherwise the tap does nothing.
            if (!userDevice.TemperatureTypeWater.isTempEnabled)
                return;

            var popup = GetPopup(userDevice);
            popup.Show(false);
        }

        /// <summary>
        /// A new popup is built on each call. The content template holds up to four mode icons and
        /// leaves out the one equal to OperationMode. For example, with OperationMode DHW it shows
        /// Combined, CombinedDHWPriority and Heating, so there are three icons.
        /// </summary>
        Syncfusion.XForms.PopupLayout.SfPopupLayout GetPopup(UserDevice userDevice)
        {
            var popupLayout = new Syncfusion.XForms.PopupLayout.SfPopupLayout();
            var contentTemplate = new DataTemplate(() =>
            {
                var stk = new StackLayout() { Orientation = StackOrientation.Vertical };
                stk.Padding = new Thickness(0, 10, 0, 10);

                if (userDevice.OperationMode != HeatingModeEnum.Combined)
                {
                    var modeCombinedTap = new TapGestureRecognizer();
                    modeCombinedTap.Tapped += (s, ee) =>
                    {
                        // DoSetHeatingMode is async void, so it returns at its first await.
                        // OperationMode is therefore set locally before the server replies,
                        // whatever the outcome of the request.
                        DoSetHeatingMode(userDevice.DeviceId, HeatingModeEnum.Combined);
                        userDevice.OperationMode = HeatingModeEnum.Combined;
                        // The lambda captures popupLayout and closes it here. With the footer and
                        // close button hidden, choosing a mode is the only control inside the
                        // popup that dismisses it.
                        popupLayout.IsOpen = false;
                    };
                    var imgCombined = new FFImageLoading.Svg.Forms.SvgCachedImage()
                    {
                        Source = "resource://alraBex.Resources.svg_icons.mode_1.svg",
                        HeightRequest = 60,
                    };
                    imgCombined.GestureRecognizers.Add(modeCombinedTap);
                    stk.Children.Add(imgCombined);
                }

                if (userDevice.OperationMode != HeatingModeEnum.CombinedDHWPriority)
                {
                    var modeCombinedPrioTap = new TapGestureRecognizer();
                    modeCombinedPrioTap.Tapped += (s, ee) =>
                    {
                        DoSetHeatingMode(userDevice.DeviceId, HeatingModeEnum.CombinedDHWPriority);
                        userDevice.OperationMode = HeatingModeEnum.CombinedDHWPriority;
                        popupLayout.IsOpen = false;
                    };
                    var imgCombinedPrio = new FFImageLoading.Svg.Forms.SvgCachedImage()
                    {
                        Source = "resource://alraBex.Resources.svg_icons.mode_2.svg",
                        HeightRequest = 60,
                    };
                    imgCombinedPrio.GestureRecognizers.Add(modeCombinedPrioTap);
                    stk.Children.Add(imgCombinedPrio);
                }

                if (userDevice.OperationMode != HeatingModeEnum.DHW)
                {
                    var modeDhwTap = new TapGestureRecognizer();
                    modeDhwTap.Tapped += (s, ee) =>
                    {
                        DoSetHeatingMode(userDevice.DeviceId, HeatingModeEnum.DHW);
                        userDevice.OperationMode = HeatingModeEnum.DHW;
                        popupLayout.IsOpen = false;
                    };

                    var imgDhw = new FFImageLoading.Svg.Forms.SvgCachedImage()
                    {
                        Source = "resource://alraBex.Resources.svg_icons.mode_3.svg",
                        HeightRequest = 60,
                    };
                    imgDhw.GestureRecognizers.Add(modeDhwTap);
                    stk.Children.Add(imgDhw);
                }

                if (userDevice.OperationMode != HeatingModeEnum.Heating)
                {
                    var modeHeatingTap = new TapGestureRecognizer();
                    modeHeatingTap.Tapped += (s, ee) =>
                    {
                        DoSetHeatingMode(userDevice.DeviceId, HeatingModeEnum.Heating);
                        userDevice.OperationMode = HeatingModeEnum.Heating;
                        popupLayout.IsOpen = false;
                    };

                    var imgHeating = new FFImageLoading.Svg.Forms.SvgCachedImage()
                    {
                        Source = "resource://alraBex.Resources.svg_icons.mode_4.svg",
                        HeightRequest = 60,
                    };
                    imgHeating.GestureRecognizers.Add(modeHeatingTap);
                    stk.Children.Add(imgHeating);
                }

                return stk;
            });

            popupLayout.PopupView.ContentTemplate = contentTemplate;
            popupLayout.PopupView.ShowFooter = false;
            popupLayout.PopupView.ShowCloseButton = false;
            // The same hex colour is used for the header label's text, so the header matches the
            // popup body.
            popupLayout.PopupView.BackgroundColor = Color.FromHex("#ececed");

            DataTemplate headerTemplate = new DataTemplate(() =>
            {
                Label label = new Label();
                label.Text = ResourceHelper.GetText("Heating mode");
                label.FontAttributes = FontAttributes.Bold;
                label.BackgroundColor = Color.FromHex("#214467");
                label.TextColor = Color.FromHex("#ececed");
                label.FontSize = 16;
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.VerticalTextAlignment = TextAlignment.Center;
                return label;
            });

            popupLayout.PopupView.HeaderTemplate = headerTemplate;
            popupLayout.PopupView.PopupStyle.BorderThickness = 0;
            // The height is fixed at 250 whatever the number of icons. Three 60-high icons plus 10
            // of top padding and 10 of bottom padding give 200 units of content.
            popupLayout.PopupView.HeightRequest = 250;
            return popupLayout;
        }
        #endregion EVENTS

        #region COMMON

        /// <summary>
        /// There is no null check here, unlike the tap handlers, so a BindingContext that is not a
        /// UserDevice causes a NullReferenceException. PowerMax is passed in the oldValue position.
        /// </summary>
        void UdPowerSet_OnValueChanged(float newValue)
        {
            var userDevice = GetCurrentUserDevice();
            DoSetPower(userDevice.DeviceId, newValue, userDevice.PowerMax);
        }
        
        void TcTemperature_OnSetTemperatureChanged(float newValue)
        {
            var userDevice = GetCurrentUserDevice();

            // Legacy devices always receive the set temperature as the Water type. For example,
            // with Room selected and SetTempLegacy true, Water is sent. Otherwise the selected
            // tab's type is sent.
            var tempType = userDevice.SetTempLegacy
                ? TemperatureTypeEnum.Water
                : userDevice.TemperatureType;
            DoSetTemperature(userDevice.DeviceId, newValue, tempType);
        }

        void TcTemperature_OnLogicPowerChanged(LogicPowerEnum newValue)
        {
            DoSetLogicPower(GetCurrentUserDevice().DeviceId, newValue);
        }
        
        /// <summary>
        /// This uses a hard cast, so a context of another type throws InvalidCastException and a
        /// null context throws NullReferenceException. GetCurrentUserDevice returns null instead.
        /// </summary>
        String GetCurrentDeviceId()
        {
            return ((UserDevice)this.BindingContext).DeviceId;
        }

        UserDevice GetCurrentUserDevice()
        {
            return this.BindingContext as UserDevice;
        }

        async void DoActionErr(Func<Task<bool>> action, String errMessage)
        {
            bool success;
            try
            {
                success = await action();
            }
            catch
            {
                success = false;
            }
            if (!success)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(ResourceHelper.GetText("Error"), ResourceHelper.GetText(errMessage), ResourceHelper.GetText("OK"));
                });
            }
        }

        /// <summary>
        /// Each Do* setter is async void, so callers cannot await it or see its errors. The request
        /// runs inside the lambda handed to ErrorHandler.DoActionWithError, along with the failure
        /// message text.
        /// </summary>
        async void DoSetTemperature(String deviceId, float newValue, TemperatureTypeEnum tempType)
        {
            await ErrorHandler.DoActionWithError(async () =>
            {
                return await new ApiServices().SetTemperatureAsync(deviceId, newValue, tempType, Settings.AccessToken);
                
            }, "Set temperature failed");
        }

        async void DoSetPower(String deviceId, float newValue, float oldValue)
        {
            await ErrorHandler.DoActionWithError(async () =>
            {
                // Convert.ToByte rounds to the nearest value with ties going to even, so 2.5
                // becomes 2 and 3.5 becomes 4. It throws OverflowException outside 0–255, and that
                // exception is raised inside the action given to ErrorHandler.
                return await new ApiServices().SetMaxPowerAsync(deviceId, Convert.ToByte(newValue), Settings.AccessToken);

            }, "Set max power failed");
        }

        async void DoSetLogicPower(String deviceId, LogicPowerEnum logicPower)
        {
            await ErrorHandler.DoActionWithError(async () =>
            {
                // The cast sends the enum's underlying numeric value as one byte.
                return await new ApiServices().SetLogicPowerAsync(deviceId, (byte)logicPower, Settings.AccessToken);

            }, "Set power failed");
        }

        async void DoSetHeatingMode(String deviceId, HeatingModeEnum heatingMode)
        {
            await ErrorHandler.DoActionWithError(async () =>
            {
                return await new ApiServices().SetHeatingModeAsync(deviceId, heatingMode, Settings.AccessToken);

            }, "Set heating mode failed");
        }

        private void editMenuItem_Activated(object sender, EventArgs e)
        {
            // The edit page gets the same device object as its BindingContext, so changes made
            // there show on this page without a reload.
            var editDevicePage = new EditDevice();
            editDevicePage.BindingContext = this.BindingContext;
            this.Navigation.PushAsync(editDevicePage);
        }
        
        async private void imgServiceParameters_Tapped(object sender, EventArgs e)
        {
            // GetCurrentDeviceId is evaluated when the factory lambda runs, so the device id is
            // read at push time and not when the tap handler is created.
            await NavigationHelper.PushPage(this, () => new ParametersList(GetCurrentDeviceId(), false, "", false), false);
        }

        #endregion COMMON
    }
}
