/*
 * Lists the users linked to one device and lets the viewer confirm, revoke, hand over ownership,
 * toggle parameter access or add a user by email. The device id, name and UserDevice given to the
 * constructor are kept in fields and read by later handlers. Tapping a row builds that row's
 * action list and opens a picker bound to the row. The picker's OK handler reads the row back,
 * calls the API and changes the row's flags only when the call reports success.
 */
using alraBex.Helpers;
using alraBex.Resx;
using alraBex.Services;
using alraBex.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.ListView.XForms.Control.Helpers;
using Syncfusion.SfPicker.XForms;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserListPage : ContentPage
    {
        private UserDevice _userDevice;
        private string _deviceId;
        private string _deviceName;
        /// <summary>
        /// Guards OnAppearing so that coming back to this page keeps the existing view model
        /// instead of building a new one and fetching again.
        /// </summary>
        private bool _loaded = false;
        public UserListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to the parameterless constructor runs InitializeComponent first, so
        /// pullToRefresh exists before the handler is attached.
        /// </summary>
        public UserListPage(string deviceId, string deviceName, UserDevice userDevice)
          : this()
        {
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            _deviceId = deviceId;
            _deviceName = deviceName;
            _userDevice = userDevice;
        }
        /// <summary>
        /// Back first closes an open picker, and returning true consumes the press. Only when the
        /// picker is closed does default navigation run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (pickerCtl.IsOpen)
            {
                pickerCtl.IsOpen = false;
                return true;
            }
            else
            {
                return false;
            }
        }
        private async void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            (sender as Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh).IsRefreshing = true;
            // Relies on OnAppearing having already set BindingContext to a
            // DeviceUserListViewModel.
            await (this.BindingContext as DeviceUserListViewModel).LoadData(_deviceId);
            (sender as Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh).IsRefreshing = false;
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();
            if (!_loaded)
            {
                BindingContext = new DeviceUserListViewModel(_deviceId);
                _loaded = true;
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// An unconfirmed user gets only Confirm. A confirmed non-owner gets RevokeAccess and
        /// SetOwner. The parameter toggle is offered when service access is not disabled for the
        /// device or the row is a technician, and its current flag picks Allow or Remove.
        /// </summary>
        private void userList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            lblErrorMessage.IsVisible = false;
            // Clearing the picker's context here means an early return below leaves no earlier
            // row's options bound.
            pickerCtl.BindingContext = null;
            var item = e.Item as DeviceUser;
            if (item.IsConfirmed)
            {
                // The list is rebuilt on every tap, so it follows flags changed by earlier
                // actions.
                item.DeviceUserEnums = new ObservableCollection<DeviceUserEnumObject>();
                if (!item.IsOwner)
                {
                    item.DeviceUserEnums.Add(new DeviceUserEnumObject() { DeviceUserEnumFriendlyName = EnumHelper.ToStringEnums(Helpers.DeviceUserEnum.RevokeAccess), DeviceUserEnum = Helpers.DeviceUserEnum.RevokeAccess });
                    item.DeviceUserEnums.Add(new DeviceUserEnumObject() { DeviceUserEnumFriendlyName = EnumHelper.ToStringEnums(Helpers.DeviceUserEnum.SetOwner), DeviceUserEnum = Helpers.DeviceUserEnum.SetOwner });
                }
                if (!(_userDevice.IsUserServiceAccessDisabled) || item.IsTechnican)
                {
                    if (item.IsParameterAccesEnabled)
                    {
                        item.DeviceUserEnums.Add(new DeviceUserEnumObject() { DeviceUserEnumFriendlyName = EnumHelper.ToStringEnums(Helpers.DeviceUserEnum.RemoveParametersAccess), DeviceUserEnum = Helpers.DeviceUserEnum.RemoveParametersAccess });
                    }
                    else
                    {
                        item.DeviceUserEnums.Add(new DeviceUserEnumObject() { DeviceUserEnumFriendlyName = EnumHelper.ToStringEnums(Helpers.DeviceUserEnum.AllowParametersAccess), DeviceUserEnum = Helpers.DeviceUserEnum.AllowParametersAccess });
                    }
                }

            }
            else
            {
                item.DeviceUserEnums = new ObservableCollection<DeviceUserEnumObject>() { new DeviceUserEnumObject() { DeviceUserEnumFriendlyName = EnumHelper.ToStringEnums(Helpers.DeviceUserEnum.Confirm), DeviceUserEnum = Helpers.DeviceUserEnum.Confirm } };
            }

            // Only reachable with an empty list for a confirmed owner on a device with service
            // access disabled who is not a technician; no picker opens then.
            if (!item.DeviceUserEnums.Any())
            {
                return;
            }

            // The OK handler recovers the tapped row from this binding context.
            pickerCtl.BindingContext = item;
            pickerCtl.IsOpen = true;
        }

        /// <summary>
        /// Confirm, RevokeAccess and SetOwner ask first through DisplayAlert, while parameter
        /// access changes apply without a prompt. The busy indicator covers the whole action, and
        /// the lambda's result is not read here.
        /// </summary>
        private async void pickerCtl_OkButtonClicked(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            var userItem = (sender as SfPicker).BindingContext as DeviceUser;
            busyIndicator.IsVisible = true;
            busyIndicator.IsBusy = true;
            await ErrorHandler.DoActionWithError(async () =>
            {
                if (((DeviceUserEnumObject)e.NewValue).DeviceUserEnum == Helpers.DeviceUserEnum.Confirm)
                {

                    if (await DisplayAlert(EnumHelper.ToStringEnums(((DeviceUserEnumObject)e.NewValue).DeviceUserEnum), ResourceHelper.GetText("Confirm access for this user") + "?", ResourceHelper.GetText("OK"), ResourceHelper.GetText("Cancel")))
                    {
                        var res = await new ApiServices().ConfirmUserAsync(userItem.DeviceId, userItem.UserDeviceId, Settings.AccessToken);
                        if (res)
                        {
                            userItem.IsConfirmed = true;
                            userItem.IsRefused = false;

                        }
                    }
                }
                else if (((DeviceUserEnumObject)e.NewValue).DeviceUserEnum == Helpers.DeviceUserEnum.RevokeAccess)
                {
                    if (await DisplayAlert(EnumHelper.ToStringEnums(((DeviceUserEnumObject)e.NewValue).DeviceUserEnum), ResourceHelper.GetText("Revoke access for this user") + "?", ResourceHelper.GetText("OK"), ResourceHelper.GetText("Cancel")))
                    {
                        var res = await new ApiServices().RevokeUserAccessAsync(userItem.DeviceId, userItem.UserDeviceId, Settings.AccessToken);
                        if (res)
                        {
                            userItem.IsConfirmed = false;
                            userItem.IsRefused = true;

                        }
                    }
                }
                else if (((DeviceUserEnumObject)e.NewValue).DeviceUserEnum == Helpers.DeviceUserEnum.SetOwner)
                {
                    if (await DisplayAlert(EnumHelper.ToStringEnums(((DeviceUserEnumObject)e.NewValue).DeviceUserEnum), ResourceHelper.GetText("Set user as device owner") + "?\n" + ResourceHelper.GetText("You will lose access to this screen") + "!", ResourceHelper.GetText("OK"), ResourceHelper.GetText("Cancel")))
                    {
                        var res = await new ApiServices().SetOwnerAsync(userItem.DeviceId, userItem.UserDeviceId, Settings.AccessToken);
                        if (res)
                        {
                            // Clears IsOwner on every listed row before marking the new owner, so
                            // only one row shows as owner.
                            foreach (var item in (this.BindingContext as DeviceUserListViewModel).DeviceUserList)
                            {
                                item.IsOwner = false;
                            }
                            userItem.IsOwner = true;
                        }
                        // Runs whenever the alert was accepted, whether or not SetOwnerAsync
                        // returned true, and leaves the page as the alert warns.
                        await Navigation.PopAsync();
                    }
                }
                else if (((DeviceUserEnumObject)e.NewValue).DeviceUserEnum == Helpers.DeviceUserEnum.AllowParametersAccess)
                {
                    var res = await new ApiServices().SetServiceMenuAccessAsync(true, userItem.UserDeviceId, Settings.AccessToken);
                    if (res)
                    {
                        userItem.IsParameterAccesEnabled = true;
                        // Allowing access also clears the rejected flag.
                        userItem.IsParameterAccessRejected = false;
                    }
                }
                else if (((DeviceUserEnumObject)e.NewValue).DeviceUserEnum == Helpers.DeviceUserEnum.RemoveParametersAccess)
                {
                    var res = await new ApiServices().SetServiceMenuAccessAsync(false, userItem.UserDeviceId, Settings.AccessToken);
                    if (res)
                    {
                        // Removing access leaves IsParameterAccessRejected unchanged.
                        userItem.IsParameterAccesEnabled = false;
                    }
                }
                return true;

            }, "Error");

            // Reached once DoActionWithError has returned, which hides the indicator again.
            busyIndicator.IsVisible = false;
            busyIndicator.IsBusy = false;

        }

        private void pickerCtl_CancelButtonClicked(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            pickerCtl.IsOpen = false;
        }

        private async void AddUser_Clicked(object sender, EventArgs e)
        {
            // The label is made visible and red up front, so every early return below shows a red
            // message. Only the success path switches it to green.
            lblErrorMessage.IsVisible = true;
            lblErrorMessage.TextColor = Color.Red;
            // Whitespace-only input trims to empty and is rejected here, so the later Trim calls
            // operate on non-null text.
            if (string.IsNullOrEmpty(tbxAddUserToDeviceEmail.Text?.Trim()))
            {
                lblErrorMessage.Text = ResourceHelper.GetText("Please enter a valid email address");
                return;
            }
            var viewModel = this.BindingContext as DeviceUserListViewModel;
            var alreadyExists = viewModel.DeviceUserList.Where(p => p.UserEmail == tbxAddUserToDeviceEmail.Text.Trim()).FirstOrDefault();
            if (alreadyExists != null)
            {
                lblErrorMessage.Text = ResourceHelper.GetText("Device is already added for this user");
                return;
            }
            var success = await ErrorHandler.DoActionWithError(async () =>
            {
                var result = await new ApiServices().AddDeviceUserAsync(_deviceId, tbxAddUserToDeviceEmail.Text.Trim(), _deviceName, Settings.AccessToken);
                // Reads the "success" entry of the API result and converts it to the bool that
                // decides which message is shown.
                return Convert.ToBoolean(result["success"]);
            });
            // Reached with false either when the API reports failure or when DoActionWithError
            // gives back false.
            if (!success)
            {
                lblErrorMessage.Text = ResourceHelper.GetText("Add device to user failed.");
                return;
            }

            lblErrorMessage.Text = ResourceHelper.GetText("Successfully added device to user");
            lblErrorMessage.TextColor = Color.Green;
            tbxAddUserToDeviceEmail.Text = string.Empty;
            // Reloads the list so the newly added user appears, which also makes a repeated add of
            // the same email hit the duplicate check.
            await (this.BindingContext as DeviceUserListViewModel).LoadData(_deviceId);
        }
    }

}
