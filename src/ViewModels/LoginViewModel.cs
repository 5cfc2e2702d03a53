/*
 * Logs in with credentials prefilled from Settings, stores the returned token, the username and
 * the token expiry in Settings, then replaces the main page with the menu. On failure, the
 * exception message is localized into ErrorMessage and the spinner is stopped.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using alraBex.Services;
using alraBex.Helpers;

namespace alraBex.ViewModels
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string ErrorMessage { get; set; }

        private bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                NotifyPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// A new AsyncCommand is built on every read of the property.
        /// </summary>
        public ICommand LoginCommand => new AsyncCommand(async () =>
        {
            try
            {
                IsLoading = true;
                // Item1 of the result is stored as the access token and Item2 is treated as the
                // token lifetime in seconds.
                var result = await new ApiServices().LoginAsync(Username, Password);
                Settings.AccessToken = result.Item1;
                Settings.Username = Username;
                // Expiry is the current time plus Item2 seconds, e.g. 3600 gives one hour from
                // now. DateTime.Now is already local, so ToLocalTime leaves it unchanged.
                Settings.AccessTokenExpirationDate = DateTime.Now.AddSeconds(result.Item2).ToLocalTime();
                Application.Current.MainPage = new MenuPage();
            }
            catch (Exception ex)
            {
                ErrorMessage = ResourceHelper.GetText(ex.Message);
                NotifyPropertyChanged(nameof(ErrorMessage));
                // IsLoading is cleared only here. On success the whole page is replaced instead.
                IsLoading = false;
            }
        });

        public LoginViewModel()
        {
            // Password is only read from Settings. This class never writes it back.
            Username = Settings.Username;
            Password = Settings.Password;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
