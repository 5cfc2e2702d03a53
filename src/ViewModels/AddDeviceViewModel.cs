/*
 * Validates a device identifier and name typed on a screen, registers the device through
 * ApiServices using the stored access token, then shows a confirmation alert and replaces the main
 * page with the menu. Validation messages and server errors both land in ErrorMessage.
 * ErrorMessage is a plain auto-property, so bindings learn of it only from the single notification
 * raised in the command's finally block.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.ObjectModel;
using alraBex.Helpers;
using alraBex.Services;

namespace alraBex.ViewModels
{
    public class AddDeviceViewModel : INotifyPropertyChanged
    {
        private readonly ApiServices _apiServices = new ApiServices();

        public string DeviceId { get; set; }

        public string DeviceName { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// The expression-bodied getter builds a new AsyncCommand on every read, so each binding
        /// read gets its own command object.
        /// </summary>
        public ICommand CreateDeviceCommand => new AsyncCommand(async () =>
        {
            try
            {
                // A null, empty or shorter-than-10 id stops here before any request. Longer ids
                // pass, e.g. a 12-character id is accepted.
                if (string.IsNullOrEmpty(DeviceId) || DeviceId.Length < 10)
                {
                    ErrorMessage = ResourceHelper.GetText("Device ID must be 10 symbols");
                    return;
                }
                if (string.IsNullOrEmpty(DeviceName) || DeviceName.Length < 2)
                {
                    ErrorMessage = ResourceHelper.GetText("Device Name must be at least 2 symbols");
                    return;
                }
                await _apiServices.CreateDevice(DeviceId, DeviceName, Settings.AccessToken);
                await Application.Current.MainPage.DisplayAlert(ResourceHelper.GetText("Confirm access"), ResourceHelper.GetText("Confirm access for your user on the device screen."), ResourceHelper.GetText("OK"));
                Application.Current.MainPage = new MenuPage();
            }
            catch (Exception ex)
            {
                // An exception with an empty message sends the user to the menu page. Any other
                // message is used as a key for ResourceHelper.GetText and shown as the error.
                if (string.IsNullOrEmpty(ex.Message))
                {
                    Application.Current.MainPage = new MenuPage();
                }
                else
                {
                    ErrorMessage = ResourceHelper.GetText(ex.Message);
                }
            }
            finally
            {
                // Runs on every path, including the early validation returns, so the view always
                // re-reads the error text.
                NotifyPropertyChanged(nameof(ErrorMessage));
            }
        });

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
