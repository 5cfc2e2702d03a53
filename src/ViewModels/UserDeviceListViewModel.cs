/*
 * Holds the state of a screen that lists user devices: the device collection and flags for
 * loading, error and reconnecting. Each setter raises PropertyChanged so bound views refresh.
 * Setting IsReconnecting drives ErrorMessage and IsError together. IsError announces a true value
 * only after a two-second delay, while false is announced at once. IsLoaded is derived from
 * whether a list has been assigned and raises no event of its own.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace alraBex.ViewModels
{
    public class UserDeviceListViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private bool _isError;
        private bool _isReconnecting;
        private string _errorMessage;
        private ObservableCollection<UserDevice> _userDeviceList;

        public ObservableCollection<UserDevice> UserDeviceList
        {
            get
            {
                return _userDeviceList;
            }
            set
            {
                _userDeviceList = value;
                NotifyPropertyChanged(nameof(UserDeviceList));
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                NotifyPropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsError
        {
            get
            {
                return _isError;
            }
            set
            {
                _isError = value;
                // The field changes at once and only the event is delayed: true is announced after
                // 2000 ms. False uses a delay of 0, which completes immediately, so the event is
                // raised synchronously inside the setter.
                NotifyPropertyChangedDelayed(nameof(IsError), value? 2000 : 0);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                NotifyPropertyChanged(nameof(ErrorMessage));
            }
        }

        public bool IsReconnecting
        {
            get
            {
                return _isReconnecting;
            }
            set
            {
                _isReconnecting = value;
                // ErrorMessage is set before IsError, so the text is already in place when the
                // error flag is announced.
                ErrorMessage = value ? ResourceHelper.GetText("Connecting...") : "";
                IsError = value;
            }
        }

        public bool IsLoaded
        {
            get
            {
                // Becomes true once any collection has been assigned, even an empty one. Setting
                // UserDeviceList raises no change for IsLoaded, so views must re-read it on the
                // UserDeviceList notification.
                return _userDeviceList != null;
            }
        }

        public void ResetError()
        {
            // False takes the zero-delay path, so the error flag is announced before the message
            // is blanked.
            IsError = false;
            ErrorMessage = string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The setter calling this returns before the event is raised, and the handlers run on the
        /// context captured by the await once the delay ends.
        /// </summary>
        private async void NotifyPropertyChangedDelayed([CallerMemberName] string propertyName = "", int delay = 2000)
        {
            await Task.Delay(delay);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
