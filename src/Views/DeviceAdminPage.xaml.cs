/*
 * Opens a device page when a list record is tapped, and filters the list by serial number or
 * device id as the search text changes. The text handler stores the search bar so that the filter
 * predicate can read its text on each refresh.
 */
using alraBex.Helpers;
using alraBex.ViewModels;
using Syncfusion.ListView.XForms;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceAdminPage : ContentPage
    {
        /// <summary>
        /// While null, the filter passes every item.
        /// </summary>
        SearchBar searchBar = null;

        public DeviceAdminPage()
        {
            InitializeComponent();
        }

        private async void listView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Only data records open a page; other row types are ignored.
            if (e.ItemType != ItemType.Record)
                return;

            await NavigationHelper.PushPage(this, () => {

                var deviceAdminVM = e.ItemData as DeviceAdminViewModel;
                var vm = this.BindingContext as DeviceAdminListViewModel;
                var userDevice = vm.UserDeviceList.Where(d => d.DeviceId == deviceAdminVM.DeviceId && d.IsConfirmed).FirstOrDefault();
                // Without a confirmed match, a new device holding just the id is used, and false
                // is passed as the second argument.
                var ud = userDevice == null ? new UserDevice() { DeviceId = deviceAdminVM.DeviceId } : userDevice;

                return DeviceTabbedPage.GetDevicePage(ud, userDevice != null);
            }, false);
        }

        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            searchBar = sender as SearchBar;
            if (listView.DataSource != null)
            {
                listView.DataSource.Filter = FilterDevices;
                // RefreshFilter re-runs the predicate over every item.
                listView.DataSource.RefreshFilter();
            }
        }

        bool FilterDevices(object obj)
        {
            if (searchBar == null || searchBar.Text == null)
                return true;

            var device = obj as DeviceAdminViewModel;
            // Case-insensitive substring match: text "ab1" matches serial "XAB12".
            if ((device.SerialNumber != null && device.SerialNumber.ToUpper().Contains(searchBar.Text.ToUpper())) ||
                (device.DeviceId != null && device.DeviceId.ToUpper().Contains(searchBar.Text.ToUpper())))
                return true;

            return false;
        }

    }
}
