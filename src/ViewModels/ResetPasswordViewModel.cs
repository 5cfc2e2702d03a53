/*
 * Asks the server to send a password-reset email for the trimmed address. The address is first
 * checked locally with RegexUtilities.IsValidEmail. On success it shows an alert and pops the
 * current page. On a false result or an exception, it shows a localized ErrorMessage. The finally
 * block announces ErrorMessage and clears IsLoading on every path, including the validation
 * return.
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
    public class ResetPasswordViewModel : INotifyPropertyChanged
    {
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
        public string Email { get; set; }
        public string ErrorMessage { get; set; }

        public ICommand ResetCommand
        {
            get
            {
                // A new AsyncCommand is returned on every read of ResetCommand.
                return new AsyncCommand(async () =>
                {
                    try
                    {
                        IsLoading = true;
                        Email = Email?.Trim();
                        // An invalid address returns before any request, and the finally block
                        // still shows the message.
                        if (!RegexUtilities.IsValidEmail(Email))
                        {
                            ErrorMessage = ResourceHelper.GetText("Please enter a valid email address");
                            return;
                        }

                        // A false result is treated as failure without an exception, and goes to
                        // the else branch.
                        bool res = await new ApiServices().ResetPassword(Email);
                        if (res)
                        {
                            await Application.Current.MainPage.DisplayAlert("Email sent", "Please check your email and follow the instructions to change your password", ResourceHelper.GetText("OK"));
                            // Runs after the alert is dismissed and returns to the previous page.
                            // MainPage must be inside a navigation stack for this pop to work.
                            await Application.Current.MainPage.Navigation.PopAsync();
                        }
                        else
                            ErrorMessage = ResourceHelper.GetText("Failed to reset password");
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage = ResourceHelper.GetText(ex.Message);
                    }
                    finally
                    {
                        // Also runs after a successful pop, announcing whatever ErrorMessage
                        // currently holds.
                        NotifyPropertyChanged(nameof(ErrorMessage));
                        IsLoading = false;
                    }
                    
                });
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
