/*
 * Validates three password entries in order, stopping at the first failure with a localized
 * message. Once they pass, it calls the API to change the password using the stored access token.
 * On success it shows an alert and pops this page off the navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using alraBex.Services;
using alraBex.Helpers;
using Settings = alraBex.Helpers.Settings;
using ZXing.Net.Mobile.Forms;


namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {

        public ChangePasswordPage()
        {
            InitializeComponent();
        }

        private async void ChangePassword_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(tbxCurrentPassword.Text))
            {
                errorMessage.Text = ResourceHelper.GetText("Please enter current password");
                return;
            }
            if (string.IsNullOrEmpty(tbxNewPassword.Text))
            {
                errorMessage.Text = ResourceHelper.GetText("Please enter new password");
                return;
            }
            if (string.IsNullOrEmpty(tbxConfirmNewPassword.Text))
            {
                errorMessage.Text = ResourceHelper.GetText("Please confirm new password");
                return;
            }
            // The != comparison is ordinal and case-sensitive, so "Abc" and "abc" count as a
            // mismatch.
            if (tbxNewPassword.Text != tbxConfirmNewPassword.Text)
            {
                errorMessage.Text = ResourceHelper.GetText("The new password and confirmation password do not match");
                return;
            }

            bool res= await ErrorHandler.DoActionWithError(async () =>
            {
                // The confirmation text is sent as the new password; the check above guarantees it
                // equals the new entry.
                return await new ApiServices().ChangePassword(tbxCurrentPassword.Text, tbxConfirmNewPassword.Text,Settings.AccessToken);

            }, "Failed to change password");
            // On a false result the page stays open with its entries unchanged.
            if (res)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(ResourceHelper.GetText("Success"), ResourceHelper.GetText("Password changed successfully"), ResourceHelper.GetText("OK"));
                // This runs only after the user dismisses the alert, because DisplayAlert is
                // awaited.
                await this.Navigation.PopAsync();
            }
        }
    }
}
