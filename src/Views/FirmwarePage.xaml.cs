/*
 * Lists firmware updates for one device, builds its view model on first appearance, and reloads it
 * on pull-to-refresh. Tapping a row's button asks for confirmation, then sends an update request
 * for that module and reports the result in a toast. The device id given at construction is passed
 * unchanged to both the view model and the API request.
 */
using System;
using System.Linq;
using alraBex.Helpers;
using alraBex.Services;
using alraBex.ViewModels;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmwarePage : ContentPage
    {
        private string _deviceId;
        private bool _loaded = false;
        private bool _isAdmin = false;

        public FirmwarePage(string deviceId = null)
        {
            _deviceId = deviceId;
            InitializeComponent();

            // Roles are read once here, so the flag reflects the roles present when the page was
            // created.
            if (Settings.UserRoles.Contains("ADMIN"))
            {
                _isAdmin = true;
            }
        }

        private async void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            (sender as SfPullToRefresh).IsRefreshing = true;

            // Reloads through the view model set in OnAppearing instead of replacing it, keeping
            // the existing bindings.
            await (BindingContext as FirmwareUpdateListViewModel).LoadData(_deviceId);

            (sender as SfPullToRefresh).IsRefreshing = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Keeps the first view model, and its data, when the user navigates back; without this
            // guard each reappearance would build a new one.
            if (!_loaded)
            {
                BindingContext = new FirmwareUpdateListViewModel(_deviceId);
                _loaded = true;
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            // The tapped button inherits the list row's item as its BindingContext.
            var firmwareUpdate = (sender as Button)?.BindingContext as FirmwareUpdate;
            // Choosing Cancel returns before any request is sent.
            if (!await DisplayAlert(
                ResourceHelper.GetText("Update firmware"),
                string.Format(ResourceHelper.GetText("Are you sure you wish to update module: {0} to ver: {1}"),
                    firmwareUpdate.ModuleType,
                    firmwareUpdate.NewFirmwareVersion
                ),
                ResourceHelper.GetText("OK"),
                ResourceHelper.GetText("Cancel")))
                return;

            // The boolean from the wrapped API call decides which three-second toast is shown.
            var success = await ErrorHandler.DoActionWithError(async () =>
            {
                return await new ApiServices().RequestFirmwareUpdateAsync(_deviceId, firmwareUpdate.ModuleType, Settings.AccessToken);
            });

            if (success)
                await this.DisplayToastAsync(ResourceHelper.GetText("Update request sent"), 3000);
            else
                await this.DisplayToastAsync(ResourceHelper.GetText("Failed to send update request"), 3000);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
