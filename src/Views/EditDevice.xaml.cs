/*
 * Edits a device whose BindingContext must already be a ViewModels.UserDevice, since the page
 * reads it as soon as it appears. OnAppearing shows or hides buttons from ownership and the roles
 * in Settings. Deleting asks for confirmation, calls the API, then replaces the main page. The
 * users button opens a user list for the same device.
 */
using System;
using System.Linq;
using alraBex.Helpers;
using alraBex.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDevice : ContentPage 
    {
        public EditDevice()
        {
            InitializeComponent();

            // The picker holds zone Id strings, so the selected item is an id, not a TimeZoneInfo.
            pickTimeZone.ItemsSource = TimeZoneInfo.GetSystemTimeZones().Select(t => t.Id).ToList();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A non-owner still sees the button when the roles include ADMIN or SERVICEGROUPADMIN.
            btnUsers.IsVisible = (BindingContext as ViewModels.UserDevice).IsOwner || 
                Settings.UserRoles.Contains("ADMIN") || 
                Settings.UserRoles.Contains("SERVICEGROUPADMIN");

            // The button shows only while no owner is set.
            btnSetOwner.IsVisible = !(BindingContext as ViewModels.UserDevice).IsOwnerSet;
        }

        private async void deleteMenuItem_Activated(object sender, EventArgs e)
        {
            var isYes = await DisplayAlert(ResourceHelper.GetText("Delete current device"), ResourceHelper.GetText("Are you sure") + "?",
                ResourceHelper.GetText("Yes"), ResourceHelper.GetText("No"));

            if (!isYes) return;

            var success = await Helpers.ErrorHandler.DoActionWithError(async () =>
            {
                return await new ApiServices().DeleteDevice(((ViewModels.UserDevice)BindingContext).DeviceId, Settings.AccessToken);
            }, "Error");
            // After a failed delete the error has been shown and the page stays.
            if (!success) return;

            // Replacing MainPage drops the navigation stack, which still holds this deleted
            // device.
            Application.Current.MainPage = new MenuPage();
        }

        private async void btnUsers_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.PushPage(this, () => new UserListPage(
                  (BindingContext as ViewModels.UserDevice).DeviceId,
                  (BindingContext as ViewModels.UserDevice).DeviceName,
                  BindingContext as ViewModels.UserDevice), false);
        }
    }
}
