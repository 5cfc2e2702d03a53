/*
 * On construction, fetches the firmware update entries for one device from ApiServices and exposes
 * them sorted by module type. IsLoading is raised before the request and cleared after it whether
 * or not it succeeds. A failure sets IsError and an ErrorMessage produced by
 * ApiServices.ParseException, leaving FirmwareUpdateList unset.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using alraBex.Services;
using alraBex.Helpers;

namespace alraBex.ViewModels
{
    public class FirmwareUpdateListViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private bool _isError;
        private string _errorMessage;
        private ObservableCollection<FirmwareUpdate> _firmwareUpdateList;
        public ObservableCollection<FirmwareUpdate> FirmwareUpdateList
        {
            get => _firmwareUpdateList;
            set
            {
                _firmwareUpdateList = value;
                NotifyPropertyChanged();
            }
        }

        public FirmwareUpdateListViewModel(string deviceId)
        {
            IsLoading = true;
            // The returned Task is discarded, so the constructor finishes before the list arrives.
            // Bindings pick it up through the FirmwareUpdateList notification.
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
        /// Does not set IsLoading or reset IsError itself. A caller reloading must set those first
        /// if the view should show the spinner again.
        /// </summary>
        internal async Task LoadData(string deviceId)
        {
            try
            {
                var firmwareUpdateList = await new ApiServices().GetFirmwareUpdateListAsync(Settings.AccessToken, deviceId);
                // Sorts by ModuleType descending with the default string comparer, e.g. "Main"
                // comes before "Display". Entries with a null ModuleType sort last.
                FirmwareUpdateList = new ObservableCollection<FirmwareUpdate>(firmwareUpdateList.OrderByDescending(u => u.ModuleType));
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ApiServices.ParseException(ex);
            }
            // Cleared on both the success and the failure path.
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
