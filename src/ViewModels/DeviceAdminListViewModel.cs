/*
 * On construction, loads the user's device list and then the admin device list from ApiServices,
 * and exposes the admin list as an observable collection for binding. IsLoading starts true in the
 * constructor and is cleared once both requests finish or one fails. IsLoaded is its inverse and
 * is announced alongside it. On failure, IsError is set and ErrorMessage receives the text
 * produced by ApiServices.ParseException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using alraBex.Services;
using alraBex.Helpers;

namespace alraBex.ViewModels
{
    public class DeviceAdminListViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private bool _isError;
        private string _errorMessage;
        private ObservableCollection<DeviceAdminViewModel> _deviceAdminList;
        public ObservableCollection<DeviceAdminViewModel> DeviceAdminList
        {
            get => _deviceAdminList;
            set
            {
                _deviceAdminList = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Filled by LoadData before the admin list. UserDeviceList reads and writes it without
        /// raising change events.
        /// </summary>
        private IList<UserDevice> _userDeviceList;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                NotifyPropertyChanged();
                // IsLoaded has no setter, so its change is announced here whenever IsLoading
                // changes.
                NotifyPropertyChanged(nameof(IsLoaded));
            }
        }

        public bool IsLoaded => !IsLoading;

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

        public IList<UserDevice> UserDeviceList { get => _userDeviceList; set => _userDeviceList = value; }

        public DeviceAdminListViewModel()
        {
            IsLoading = true;
            // LoadData is async void and not awaited, so the constructor returns while the
            // requests are still running. Its exceptions are caught inside LoadData.
            LoadData();
        }

        private async void LoadData()
        {
            try
            {
                // The two requests run one after the other, each on a new ApiServices. If the
                // first throws, the admin list is never requested and DeviceAdminList keeps its
                // previous value.
                _userDeviceList = await new ApiServices().GetUserDeviceListAsync(Settings.AccessToken);
                DeviceAdminList = new ObservableCollection<DeviceAdminViewModel>(await new ApiServices().GetDeviceAdminListAsync(Settings.AccessToken));
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ApiServices.ParseException(ex);
            }
            // Reached after success or after a caught failure, so the loading flag is cleared in
            // both cases.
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
