/*
 * Shows account settings: one handler opens the password change page, and the other asks for a
 * Yes/No confirmation, requests account deletion with the stored access token and, only when that
 * returns true, logs out and makes a login page the app's root.
 */
using System;
using alraBex.Helpers;
using alraBex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountSettingsPage : ContentPage
    {
        public AccountSettingsPage()
        {
            InitializeComponent();
        }

        private async void ChangePassword_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.PushPage(this, () => new ChangePasswordPage(), false);
        }

        private async void DeleteAccount_Clicked(object sender, EventArgs e)
        {
            bool isYes = await Application.Current.MainPage.DisplayAlert(ResourceHelper.GetText("Confirm"), ResourceHelper.GetText("All your settings will be lost, this operation can NOT be undone." +
                                                                                                                    "Are you sure you want to delete your account?"), ResourceHelper.GetText("Yes"), ResourceHelper.GetText("No"));
            // Choosing No returns before any service call is made.
            if (!isYes)
                return;

            // The deletion call goes through ErrorHandler, and only a true result goes on to
            // logout.
            bool res = await ErrorHandler.DoActionWithError(async () => { return await new ApiServices().DeleteAccount(Settings.AccessToken); }, "Error!");
            if (res)
            {
                Settings.Logout();
                // Setting MainPage instead of pushing a page drops the old navigation stack, so
                // Back cannot return to the account pages.
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
        }
    }
}
