/*
 * Shows a device's saved parameter configurations, fetched from ApiServices, and lets the user
 * save, load, edit or delete them. OnAppearing fills the list through LoadSavedParameterList, and
 * a successful save or delete calls it again. Every server call uses the shared _deviceId and
 * Settings.AccessToken. Tapping a list item, or using one of its menu items, leads to the same
 * LoadParameters, EditParameters and DeleteParameters helpers, which take the item's string form
 * as the configuration name. A confirmed load sets the static ParametersList.sRefreshOnAppearing
 * flag.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using alraBex.Helpers;
using alraBex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigurationPage : ContentPage
    {
        /// <summary>
        /// Device identifier given by the caller; every API request and every page opened from here
        /// uses it.
        /// </summary>
        string _deviceId;

        public ConfigurationPage(string deviceId)
        {
            _deviceId = deviceId;
            InitializeComponent ();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs each time the page appears, including on return from a pushed ParametersList or
            // FirmwarePage, so the list is fetched again then.
            await LoadSavedParameterList();
        }

        /// <summary>
        /// Load the list of all saved device configurations
        /// </summary>
        private async Task LoadSavedParameterList()
        {
            try
            {
                busyIndicator.IsVisible = true;
                busyIndicator.IsBusy = true;
                // The result becomes the ItemsSource as it is, and the other handlers later use
                // each item's ToString() as the configuration name.
                var res = await (new ApiServices()).GetSavedParameterListAsync(_deviceId, Settings.AccessToken);
                listSavedParameters.ItemsSource = res;
                busyIndicator.IsVisible = false;
                busyIndicator.IsBusy = false;
            }
            catch (Exception ex)
            {
                // On failure the list keeps its previous items and no message is shown; only the
                // indicator is hidden.
                busyIndicator.IsVisible = false;
                busyIndicator.IsBusy = false;
            }
        }

        /// <summary>
        /// Save the currently loaded parameters (of a service) under the display name provided
        /// </summary>
        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Hides any message left from an earlier attempt, so a successful save leaves no
                // stale error on screen.
                ClearResultMessage();
                if (!String.IsNullOrEmpty(tbxParametersName.Text))
                {
                    // The request holds an empty ParamValues list with createNew set, plus the
                    // name, device and upper-cased two-letter UI language, for example "EN" for an
                    // English culture.
                    var parameters = new ParametersToSave()
                    {
                        ParamValues = new List<Tuple<int, int>>(),
                        createNew = true,
                        deviceId = _deviceId,
                        parameterCollectionName = tbxParametersName.Text,
                        culture = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToUpper()
                    };
                    var res = await (new ApiServices()).SaveServiceParameterCollectionAsync(parameters, Settings.AccessToken);

                    // An exception from the request or from this conversion is caught below and
                    // shown as an alert instead of in the label.
                    var result = Convert.ToBoolean(res["success"]);
                    String ErrorMsg = string.Empty;
                    
                    if (!result)
                    {
                        // A server errorMsg goes through ResourceHelper.GetText, so it is treated
                        // as a text key just like the fallback message.
                        if (res.ContainsKey("errorMsg"))
                            ErrorMsg = ResourceHelper.GetText(res["errorMsg"].ToString());
                        else
                            ErrorMsg = ResourceHelper.GetText("Error while saving configuration");
                        lblResultMessage.IsVisible = true;
                        lblResultMessage.Text = ErrorMsg;
                    }
                    else
                    {
                        // Clearing the name field and then reloading makes the new entry show in
                        // the list.
                        this.tbxParametersName.Text = String.Empty;
                        await LoadSavedParameterList();
                    }
                }
                else
                {
                    // A null or empty name sends no request and only shows the message.
                    lblResultMessage.IsVisible = true;
                    lblResultMessage.Text = ResourceHelper.GetText("Invalid configuration name");
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(ResourceHelper.GetText("Error"), ResourceHelper.GetText("Error while saving configuration"), ResourceHelper.GetText("OK"));
            }
        }      

        private void ClearResultMessage()
        {
            lblResultMessage.IsVisible = false;
            lblResultMessage.Text = String.Empty;
        }      

        /// <summary>
        /// Load a specific list of parameters from the list of saved configurations
        /// </summary>
        private async void LoadMenuItem_Clicked(object sender, EventArgs e)
        {
            // The menu item's CommandParameter carries the configuration name.
            MenuItem mi = (MenuItem)sender;
            await LoadParameters(mi.CommandParameter.ToString());
        }

        private async Task LoadParameters(String configurationName)
        {
            try
            {
                // Choosing Cancel does nothing, and the refresh flag stays unchanged.
                if (await this.DisplayAlert(ResourceHelper.GetText("Load configuration"), ResourceHelper.GetText("Are you sure you wish to load configuration") + " : " + configurationName, ResourceHelper.GetText("OK"), ResourceHelper.GetText("Cancel")))
                {
                    busyIndicator.IsVisible = true;
                    busyIndicator.IsBusy = true;
                    var res = await (new ApiServices()).LoadServiceParameterCollectionAsync(_deviceId, configurationName, Settings.AccessToken);
                    busyIndicator.IsVisible = false;
                    busyIndicator.IsBusy = false;
                    if (Convert.ToBoolean(res["success"]) == false)
                    {
                        // The failedParams value uses a null-conditional call, so if it is null
                        // only the message and colon are shown.
                        await this.DisplayAlert(ResourceHelper.GetText("Error"), ResourceHelper.GetText("Failed to load configuration") + ": " + res["failedParams"]?.ToString(), ResourceHelper.GetText("OK"));
                    }
                    else
                    {
                        await this.DisplayAlert(ResourceHelper.GetText("Success"), ResourceHelper.GetText("Successfully loaded configuration"), ResourceHelper.GetText("OK"));
                    }
                    // Set after both success and failure, once the user has confirmed the load.
                    ParametersList.sRefreshOnAppearing = true;
                }
            }
            catch (Exception ex)
            {
                // The indicator is also hidden here because the exception may be thrown before it
                // was turned off above.
                busyIndicator.IsVisible = false;
                busyIndicator.IsBusy = false;
                await this.DisplayAlert(ResourceHelper.GetText("Error"), ResourceHelper.GetText("Failed to load configuration"), ResourceHelper.GetText("OK"));
            }
        }


        /// <summary>
        /// Delete a specific list of parameters from the list of saved configurations
        /// </summary>
        private async void DeleteMenuItem_Clicked(object sender, EventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            await DeleteParameters(mi.CommandParameter.ToString());
        }

        private async Task DeleteParameters(String configurationName)
        {
            if (await this.DisplayAlert(ResourceHelper.GetText("Delete configuration"), ResourceHelper.GetText("Are you sure you wish to delete configuration") + " : " + configurationName, ResourceHelper.GetText("OK"), ResourceHelper.GetText("Cancel")))
            {
                // DoActionWithError receives the failure text key, and its boolean result decides
                // whether the list is reloaded.
                var res = await ErrorHandler.DoActionWithError(async () => await (new ApiServices()).DeleteServiceParameterCollectionAsync(_deviceId, configurationName, Settings.AccessToken), "Failed to delete configuration");
                if (res)
                    await LoadSavedParameterList();
            }
        }

        /// <summary>
        /// Edit a specific list of saved parameters 
        /// </summary>
        private void EditMenuItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                MenuItem mi = (MenuItem)sender;
                EditParameters(mi.CommandParameter.ToString());
            }
            catch (Exception ex)
            {
            }
        }

        private void EditParameters(String configurationName)
        {
            // Opens ParametersList for the same device and the chosen configuration; PushAsync is
            // not awaited.
            ParametersList pList = new ParametersList(_deviceId, true, configurationName, false);
            this.Navigation.PushAsync(pList);
        }

        private async void listSavedParameters_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The action sheet returns the chosen button's text, which is compared with the same
            // localized strings; Cancel or dismissing it matches no branch.
            string action = await DisplayActionSheet(e.Item.ToString(), ResourceHelper.GetText("Cancel"), null, ResourceHelper.GetText("Edit"), ResourceHelper.GetText("Load"), ResourceHelper.GetText("Delete"));

            if (action == ResourceHelper.GetText("Delete"))
                await DeleteParameters(e.Item.ToString());
            else if (action == ResourceHelper.GetText("Edit"))
                EditParameters(e.Item.ToString());
            else if (action == ResourceHelper.GetText("Load"))
                await LoadParameters(e.Item.ToString());
        }

        private void FirmwareMenuItem_Activated(object sender, EventArgs e)
        {
            // Opens the firmware page for the same device; PushAsync is not awaited.
            FirmwarePage fwPage = new FirmwarePage(_deviceId);
            this.Navigation.PushAsync(fwPage);
        }
    }
}
