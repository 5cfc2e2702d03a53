/*
 * Lets the user change one enumerated device parameter in a modal page. OK compares the picker's
 * choice with the bound ServiceParameter, sends a changed value to ApiServices for DeviceId, and
 * closes only on success. On failure the old value is restored and an error label stays visible,
 * so the user can retry or cancel.
 */
using System;
using alraBex.Helpers;
using alraBex.Services;
using alraBex.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropdownParameterPage : ContentPage
    {
        public String DeviceId { get; set; }
        public DropdownParameterPage()
        {
            InitializeComponent();


        }

        async void btnOk_Clicked(System.Object sender, System.EventArgs e)
        {
            // BindingContext must be a ServiceParameter and the picker must have a selection, or
            // the dereferences below fail.
            ServiceParameter param = this.BindingContext as ServiceParameter;
            int oldValue = param.Value;
            int newValue = (pickerCtl.SelectedItem as ServiceParameterEnum).value;


            // After a failed attempt the value was reverted but the error text remains, so
            // pressing OK again with the same choice resends instead of closing.
            if (newValue == oldValue && String.IsNullOrEmpty(lblError.Text))
            {
                await Navigation.PopModalAsync();
                return;
            }
                
            // The value is written before the call so the request carries it; both failure paths
            // put back oldValue.
            param.Value = newValue;

            try
            {
                busyIndicator.IsVisible = true;
                busyIndicator.IsBusy = true;
                bool res = await new ApiServices().SetParameterAsync(DeviceId, param, Settings.AccessToken);
                busyIndicator.IsVisible = false;
                busyIndicator.IsBusy = false;
                // A false result keeps the page open with the error visible, and so does an
                // exception.
                if (res == false)
                {
                    param.Value = oldValue;
                    lblError.Text = "Set parameter failed";
                    lblError.IsVisible = true;
                    return;
                }

            }
            catch (Exception)
            {
                busyIndicator.IsVisible = false;
                busyIndicator.IsBusy = false;
                lblError.Text = "Set parameter failed";
                lblError.IsVisible = true;
                param.Value = oldValue;
                return;
            }

            await Navigation.PopModalAsync();
        }

        async void btnCancel_Clicked(System.Object sender, System.EventArgs e)
        {
            // Cancel leaves Value untouched, because only btnOk_Clicked writes it.
            await Navigation.PopModalAsync();
        }
    }
}
