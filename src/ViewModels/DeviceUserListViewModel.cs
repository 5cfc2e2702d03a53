/*
 * On construction, fetches the users of one device from ApiServices and exposes them with owners
 * first. IsLoading is set before the request and cleared after it. A failure sets IsError and an
 * ErrorMessage produced by ApiServices.ParseException instead of the list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using alraBex.Services;
using alraBex.Helpers;

namespace alraBex.ViewModels
{
    public class DeviceUserListViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private bool _isError;
        private string _errorMessage;
        private ObservableCollection<DeviceUser> _deviceUserList;
        public ObservableCollection<DeviceUser> DeviceUserList
        {
            get => _deviceUserList;
            set
            {
                _deviceUserList = value;
                NotifyPropertyChanged();
            }
        }

        public DeviceUserListViewModel(string deviceId)
        {
            IsLoading = true;
            // The Task returned by LoadData is discarded, so the constructor returns while loading
            // continues. LoadData catches its own exceptions.
            LoadData(deviceId);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsError
        {
            get => _isError;
            set
            {
                _isError = value;
                NotifyPropertyChanged();
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Internal and awaitable, so code in the assembly can call it again for the same or
        /// another device. It does not set IsLoading to true or clear IsError itself, so a caller
        /// reloading must do so.
        /// </summary>
        internal async Task LoadData(string deviceId)
        {
            try
            {
                var deviceUserList = await new ApiServices().GetDeviceUserListAsync(Settings.AccessToken, deviceId);
                // OrderByDescending on a bool puts owners (true) first. LINQ ordering is stable,
                // so the server's order is kept within owners and within the other users.
                DeviceUserList = new ObservableCollection<DeviceUser>(deviceUserList.OrderByDescending(u => u.IsOwner));
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ApiServices.ParseException(ex);
            }
            // Runs after success or after a caught failure, so the spinner flag is cleared either
            // way.
            IsLoading = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
