/*
 * Lets the user turn a boolean service parameter on or off on a modal page, with the parameter
 * bound as the page's BindingContext. OK sends the switch state to the device through ApiServices,
 * using DeviceId and the stored access token, and then closes the page. If sending fails, the
 * parameter's Value is restored and an error is shown while the page stays open. Cancel closes the
 * page without sending.
 */
using System;
using alraBex.Helpers;
using alraBex.Services;
using alraBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoolParameterPage : ContentPage
    {
        public string DeviceId { get; set; }

        public BoolParameterPage()
        {
            InitializeComponent();
        }

        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            ServiceParameter parameter = BindingContext as ServiceParameter;
            int oldValue = parameter.Value;
            // True becomes 1 and false becomes 0, so turning the switch on over a Value of 0
            // counts as a change.
            uint newValue = Convert.ToUInt32(switchCtl.IsToggled);
            // Error text left by a failed attempt forces a resend even when the value is
            // unchanged, so the user can retry.
            if (newValue == oldValue && string.IsNullOrEmpty(lblError.Text))
            {
                await Navigation.PopModalAsync();
                return;
            }
            parameter.AdjustedNumericValue = newValue;
            try
            {
                busyIndicator.IsVisible = true;
                busyIndicator.IsBusy = true;
                bool res = await new ApiServices().SetParameterAsync(DeviceId, parameter, Settings.AccessToken);
                busyIndicator.IsVisible = false;
                busyIndicator.IsBusy = false;

                if (!res)
                {
                    // Put back the value from before OK, since setting the new one failed.
                    parameter.Value = oldValue;
                    lblError.Text = "Set parameter failed";
                    return;
                }
            }
            catch(Exception)
            {
                busyIndicator.IsVisible = false;
                busyIndicator.IsBusy = false;
                lblError.Text = "Set parameter failed";
                lblError.IsVisible = true;
                parameter.Value = oldValue;
                return;
            }
            await Navigation.PopModalAsync();
        }

        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
