/*
 * Registers an account through ApiServices and, on success, logs straight in with the same
 * credentials, stores the token, username and expiry in Settings, and opens the menu. A false
 * result or any exception leaves a localized ErrorMessage. The finally block announces
 * ErrorMessage and clears IsLoading on every path, including the early return.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using alraBex.Helpers;
using alraBex.Services;

namespace alraBex.ViewModels
{
    public class RegisterViewModel : INotifyPropertyChanged
    {
        private readonly ApiServices _apiServices = new ApiServices();

        private bool _isLoading;
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string Name { get; set; }
        public string ErrorMessage { get; set; }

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
        public ICommand RegisterCommand => new AsyncCommand(async () =>
        {
            try
            {
                IsLoading = true;
                // Trimming happens before both the register and the login calls, so the same
                // address is sent and stored.
                Email = Email?.Trim();
                bool isSuccess = await _apiServices.RegisterAsync(Email, Password, ConfirmPassword);
                // The early return still runs the finally block, which shows this message and
                // stops the spinner.
                if (!isSuccess)
                {
                    ErrorMessage = ResourceHelper.GetText("Failed to create account, please retry");
                    return;
                }

                // Same tuple as in login: Item1 is the token and Item2 is its lifetime in seconds.
                var result = await _apiServices.LoginAsync(Email, Password);
                Settings.AccessToken = result.Item1;
                Settings.Username = Email;
                Settings.AccessTokenExpirationDate = DateTime.Now.AddSeconds(result.Item2).ToLocalTime();
                Application.Current.MainPage = new MenuPage();
            }
            catch (Exception ex)
            {
                // The raw exception message is used as the lookup key for the localized text.
                ErrorMessage = ResourceHelper.GetText(ex.Message);
            }
            finally
            {
                NotifyPropertyChanged(nameof(ErrorMessage));
                IsLoading = false;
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
