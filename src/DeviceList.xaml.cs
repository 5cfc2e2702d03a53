/*
 * Shows the user's devices and keeps them current from pushed "updateStatus" messages. The
 * constructor marks the view model as loading, registers the reconnect and status callbacks, then
 * calls Reconnect. The first array message builds the list on the main thread, and later messages
 * update matching devices by DeviceId. Swipe events record the swiped device in m_currentDevice,
 * which the resend and delete tap handlers read. Tapping a confirmed device pushes its detail page
 * and keeps it in deviceDetail so that reconnect state also reaches it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.ListView.XForms;
using alraBex.Helpers;
using alraBex.Services;
using alraBex.ViewModels;
using alraBex.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
// ReSharper disable ArrangeObjectCreationWhenTypeEvident
// ReSharper disable HeapView.ClosureAllocation

namespace alraBex
{
    public partial class DeviceList : ContentPage
    {
        /// <summary>
        /// Shared service used by DeleteDevice; ResendRequest creates its own instance.
        /// </summary>
        private readonly ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// Captured on the first BindingContextChanged so that the tap recognizer is added once,
        /// not on every rebinding.
        /// </summary>
        private Image resendImage;
        private Image deleteImage;

        // Device in detail page
        private UserDevice deviceDetail = null;

        /// <summary>
        /// Set when a swipe ends and cleared when one starts; the swipe-image tap handlers read it
        /// at tap time.
        /// </summary>
        private UserDevice m_currentDevice = null;

        public DeviceList()
        {
            InitializeComponent();
	        // Precondition: the XAML must set BindingContext to a UserDeviceListViewModel during
	        // InitializeComponent, since the result is used without a null check.
	        UserDeviceListViewModel deviceList = BindingContext as UserDeviceListViewModel;
	        deviceList.IsLoading = true;
	        StatusUpdater.OnReconnect = () =>
	        {
		        MessageReconnect(StatusUpdater.IsConnected);
	        };
	        StatusUpdater.OnMethod("updateStatus",
		        (json) =>
		        {
			        UpdateStatus(json);
		        });
	        // Called after both callbacks are registered, so the first status message and
	        // connection change both reach this page.
	        StatusUpdater.Reconnect();
        }

        private void UpdateStatus(string json)
        {
	        UserDeviceListViewModel deviceList = BindingContext as UserDeviceListViewModel;
	        JsonTextReader jsonReader = new JsonTextReader(new StringReader(json));
	        // Reads one token to learn the payload shape: an array is a full device list, and an
	        // object is one device's update.
	        jsonReader.Read();
	        List<JObject> updateDevices = null;
	        bool isArray = false;
	        switch (jsonReader.TokenType)
	        {
		        case JsonToken.StartArray:
			        updateDevices = (new JsonSerializer()).Deserialize<List<JObject>>(jsonReader);
			        isArray = true;
			        break;
		        case JsonToken.StartObject:
			        // A single object is wrapped in a one-element list so that the update loop
			        // below handles both shapes alike.
			        updateDevices = new List<JObject> { (new JsonSerializer()).Deserialize<JObject>(jsonReader) };
			        break;
	        }
	        // IsLoading stays true until IsLoaded is set elsewhere, and then drops to false;
	        // IsLoaded is never set here.
	        deviceList.IsLoading = !deviceList.IsLoaded;
	        if (!deviceList.IsLoaded)
	        {
		        // Before loading, single-device updates are dropped because there is no list yet
		        // to apply them to.
		        if (!isArray) return;
		        Device.BeginInvokeOnMainThread(() =>
		        {
			        // The collection is replaced on the UI thread because the list view is bound
			        // to it.
			        deviceList.UserDeviceList = new System.Collections.ObjectModel.ObservableCollection<UserDevice>();
			        foreach (JObject jobj in updateDevices)
			        {
				        // Each JObject is written back to text and deserialized as a UserDevice.
				        deviceList.UserDeviceList.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<UserDevice>(jobj.ToString()));
			        }
			        deviceList.IsLoading = false;
			        Debug.WriteLine("DeviceList LOADED!");
		        });
		        return;
	        }
	        foreach (JObject jobj in updateDevices)
	        {
		        string devId = jobj.GetValue("DeviceId").ToString();
		        // Matches on DeviceId. For example, {"DeviceId":"7",...} is passed as raw JSON to
		        // the device whose id is "7". Unknown ids and a null list are ignored.
		        deviceList.UserDeviceList?.FirstOrDefault(d => d.DeviceId == devId)?.Update(jobj.ToString());
	        }
        }

        /// <summary>
        /// The reconnect flag is the inverse of the connection state and is mirrored onto the
        /// device shown in the detail page.
        /// </summary>
        private void MessageReconnect(bool connected)
        {
	        (BindingContext as UserDeviceListViewModel).IsReconnecting = !connected;
	        if (deviceDetail != null)
		        deviceDetail.IsReconnecting = !connected;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            lvUserDevices.SelectedItem = null;
            // Returning to this page means the detail page is gone, so its device no longer
            // receives reconnect state.
            deviceDetail = null;
            if ((BindingContext as UserDeviceListViewModel).IsLoaded)
                MessageReconnect(StatusUpdater.IsConnected);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            lvUserDevices.SelectedItem = null;
        }

        private async void DeleteDevice(string deviceID)
        {
			await ErrorHandler.DoActionWithError(
				async () => await _apiServices.DeleteDevice(deviceID, Settings.AccessToken),
				"Error deleting device");

			// Once the wrapped call returns, the navigation root is replaced with a new MenuPage.
			Application.Current.MainPage = new MenuPage();

        }

        private void addMenuItem_Activated(object sender, EventArgs e)
        {
            Views.AddDevice addDevice = new Views.AddDevice(null);
            Navigation.PushAsync(addDevice);
        }

        private async void lvUserDevices_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {

			Debug.WriteLine($"Start PushPage {MainThread.IsMainThread}");
                // The factory builds a detail page only for confirmed devices, records the device
                // in deviceDetail, and gives it this page's Navigation; unconfirmed devices yield
                // null.
                await NavigationHelper.PushPage(this, () =>
			{
				UserDevice userDevice = e.ItemData as UserDevice;
				if (userDevice.IsConfirmed)
				{
					userDevice.Navigation = Navigation;
					deviceDetail = userDevice;
					return DeviceTabbedPage.GetDevicePage(userDevice, true);
				}
				return null;
			}, false);
				Debug.WriteLine($"End PushPage {MainThread.IsMainThread}");
        }

        private void lvUserDevices_OnSelectionChanged(object sender, Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs e)
        {
            UserDevice userDevice = e.AddedItems.FirstOrDefault() as UserDevice;
            // Unconfirmed devices are not allowed to stay selected.
            if (userDevice?.IsConfirmed == false)
                lvUserDevices.SelectedItem = null;
        }

        private void resendRequestImg_BindingContextChanged(object sender, EventArgs e)
        {
            if ((resendImage == null))
            {
                // The gesture is attached to the image's parent view, not to the image itself.
                resendImage = sender as Image;
                (resendImage.Parent as View).GestureRecognizers.Add(
                    new TapGestureRecognizer()
                    {
                        TappedCallback = async (view, parameter) => { await ResendRequest(m_currentDevice?.DeviceId); }
                    });
            }
        }

        private async Task ResendRequest(string deviceId)
        {
	        bool isYes = await DisplayAlert(
		        ResourceHelper.GetText("Send access request"),
		        ResourceHelper.GetText("Please make sure the device is connected to WiFi network and is ONLINE") + ". " +
		        ResourceHelper.GetText("Confirm access for your user on the device screen.") + "\n\n" +
		        ResourceHelper.GetText("Are you sure") + "?",
		        ResourceHelper.GetText("Yes"), ResourceHelper.GetText("No"));

	        // Choosing No sends nothing.
	        if (!isYes)
		        return;

	        await ErrorHandler.DoActionWithError(
				async () => await new ApiServices().ResendRequest(deviceId, Settings.AccessToken),
				"Send access request failed");

        }

        private void deleteImg_BindingContextChanged(object sender, EventArgs e)
        {
            if ((deleteImage == null))
            {
                deleteImage = sender as Image;
                (deleteImage.Parent as View).GestureRecognizers.Add(
                    new TapGestureRecognizer()
                    {
                        TappedCallback = async (view, parameter) =>
                        {
	                        bool isYes = await DisplayAlert(
		                        ResourceHelper.GetText("Delete current device"),
		                        ResourceHelper.GetText("Are you sure") + "?",
		                        ResourceHelper.GetText("Yes"), ResourceHelper.GetText("No"));

	                        if (!isYes)
		                        return;

                            // The device id is read when the tap happens, so it belongs to the
                            // last swiped item, or is null if a swipe started but did not end. The
                            // call is not awaited.
                            DeleteDevice(m_currentDevice?.DeviceId);
                        }
                    });
            }
        }

        private void lvUserDevices_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            m_currentDevice = null;
        }

        private void lvUserDevices_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            m_currentDevice = e.ItemData as UserDevice;
        }

        private async void refreshGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Takes the device from the tapped element's binding instead of from the swipe state.
            UserDevice userDev = (sender as BindableObject).BindingContext as UserDevice;
            if (userDev == null)
	            return;

            await ResendRequest(userDev.DeviceId);
        }
    }
}
