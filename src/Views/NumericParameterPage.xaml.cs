/*
 * Modal page for editing one numeric ServiceParameter, which is taken from the BindingContext. OK
 * sends a changed value to the device through ApiServices, using DeviceId and the stored access
 * token. On failure it restores the old value and keeps the page open; on success, or when nothing
 * changed, the page closes.
 */
using System;
using alraBex.Services;
using alraBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumericParameterPage : ContentPage
    {
        /// <summary>
        /// Must be set before OK is pressed, because it identifies the target device for
        /// SetParameterAsync.
        /// </summary>
        public string DeviceId { get; set; }
        public NumericParameterPage()
        {
            InitializeComponent();
        }
        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            ServiceParameter parameter = BindingContext as ServiceParameter;
            double oldValue = parameter.AdjustedNumericValue;
            double newValue = Convert.ToDouble(numericUpDown.Value);
            // The page closes without a request only when the value is unchanged and no earlier
            // error is shown, so pressing OK again after a failure retries even with the same
            // value.
            if (newValue == oldValue && string.IsNullOrEmpty(lblError.Text))
            {
                await Navigation.PopModalAsync();
                return;
            }
            // The value is set before the request and rolled back to oldValue on a false result or
            // an exception.
            parameter.AdjustedNumericValue = newValue;
            try
            {
                busyIndicator.IsVisible = true;
                busyIndicator.IsBusy = true;
                bool res = await new ApiServices().SetParameterAsync(DeviceId, parameter, Helpers.Settings.AccessToken);
                busyIndicator.IsVisible = false;
                busyIndicator.IsBusy = false;
                if (!res)
                {
                    parameter.AdjustedNumericValue = oldValue;
                    lblError.Text = "Set parameter failed";
                    return;
                }
            }
            catch (Exception)
            {
                busyIndicator.IsVisible = false;
                busyIndicator.IsBusy = false;
                lblError.Text = "Set parameter failed";
                lblError.IsVisible = true;
                parameter.AdjustedNumericValue = oldValue;
                return;
            }
            // Reached only after a successful request.
            await Navigation.PopModalAsync();
        }

        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
