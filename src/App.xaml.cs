/*
 * Configures the app at launch: registers the Syncfusion license, loads the XAML, writes the
 * embedded resource names to debug output, applies the device culture on iOS and Android, and
 * picks the first page based on the stored access token. StatusUpdater is disconnected when the
 * app sleeps and reconnected on resume only if MenuPage is showing.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.Licensing;
using alraBex.Helpers;
using alraBex.Views;
using alraBex.Services;
using alraBex.Resx;

namespace alraBex
{
    public partial class App : Application
    {
        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            InitializeComponent();

            Debug.WriteLine("====== resource debug info =========");
            Assembly a = typeof(App).GetTypeInfo().Assembly;
            foreach (string res in a.GetManifestResourceNames())
                Debug.WriteLine("found resource: " + res);
            Debug.WriteLine("====================================");

            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                // The ILocalize culture drives resx lookups through AppResources.Culture, and
                // SetLocale applies it on the platform side.
                var culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                AppResources.Culture = culture;
                DependencyService.Get<ILocalize>().SetLocale(culture);
            }
            Xamarin.Forms.Svg.SvgImageSource.RegisterAssembly();

            // A missing token, or one that expired more than 30 minutes ago, leads to login. For
            // example, a token expiring at 10:00 and checked at 10:20 still opens MenuPage.
            if (string.IsNullOrEmpty(Settings.AccessToken) ||
                Settings.AccessTokenExpirationDate < DateTime.Now.AddMinutes(-30))
                MainPage = new NavigationPage(new LoginPage());
            else
                MainPage = new MenuPage();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            StatusUpdater.Disconnect();
        }

        protected override void OnResume()
        {
            // The login flow runs inside a NavigationPage, so StatusUpdater reconnects only when
            // MenuPage is the main page.
            if (MainPage is MenuPage)
            {
                StatusUpdater.Connect();
            }
        }
    }
}
