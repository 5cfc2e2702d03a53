/*
 * Login screen code-behind whose two tap handlers each pass the shared navigation helper this page
 * and a factory for the registration or password-reset page.
 */
using alraBex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Async void matches the event-handler signature, so the UI thread is freed while the push
        /// is awaited.
        /// </summary>
        private async void registerPageClicked(object sender, System.EventArgs eventArgs)
        {
            await NavigationHelper.PushPage(this, () => new RegisterPage(), false);
        }

        private async void ResetPasswordPageClicked(object sender, System.EventArgs eventArgs)
        {
            await NavigationHelper.PushPage(this, () => new ResetPasswordPage(), false);
        }
    }
}
