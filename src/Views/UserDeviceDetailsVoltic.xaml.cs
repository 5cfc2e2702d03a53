/*
 * Code-behind for a page bound to a UserDevice: power-mode changes from tcTemperature are sent to
 * the API for that device's id, leaving the page clears the device's IsReconnecting flag, and the
 * edit menu opens EditDevice on the same binding context.
 */
using System;
using alraBex.Helpers;
using alraBex.Services;
using alraBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserDeviceDetailsVoltic : ContentPage {

        public UserDeviceDetailsVoltic() {
            InitializeComponent();
            tcTemperature.OnPowerModeChanged += TcTemperature_OnPowerModeChanged;
        }

        private void TcTemperature_OnPowerModeChanged(ModeEnum newValue) {
            // When BindingContext is not a UserDevice, a null device id is passed on instead of
            // throwing.
            DoSetMode(GetCurrentUserDevice()?.DeviceId, newValue);
        }

        protected override void OnAppearing() {
            base.OnAppearing();
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            UserDevice userDevice = GetCurrentUserDevice();
            if (userDevice != null) {
                userDevice.IsReconnecting = false;
            }
        }

        private UserDevice GetCurrentUserDevice() {
            // The as cast yields null for a null or differently typed context, which every caller
            // tolerates.
            return BindingContext as UserDevice;
        }

        private async void DoSetMode(string deviceId, ModeEnum mode) {
            await ErrorHandler.DoActionWithError(async () => {
                // The mode is narrowed to byte, so its numeric enum value is what the request
                // carries.
                return await new ApiServices().SetModeVolticAsync(deviceId, (byte)mode, alraBex.Helpers.Settings.AccessToken);
            }, "Set power failed");
        }

        private void editMenuItem_Activated(object sender, EventArgs e) {
            EditDevice editDevice = new EditDevice();
            // Both pages then bind to the same context object.
            editDevice.BindingContext = BindingContext;
            Navigation.PushAsync(editDevice);
        }
    }
}
