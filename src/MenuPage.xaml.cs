/*
 * Builds the app's master-detail shell: a side menu whose handlers each replace Detail with a new
 * NavigationPage, starting on the device list. On construction it disconnects the status channel,
 * registers handlers for server-pushed messages and loads the user's roles, which decide whether
 * the device-admin entry is shown. Each pushed message is deserialized from JSON and turned into a
 * prompt or snackbar through InvokeMainThread, which runs these one at a time behind a shared
 * semaphore. Logging out clears settings and swaps the app's main page to the login page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using alraBex.Helpers;
using alraBex.Services;
using alraBex.ViewModels;
using alraBex.Views;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : MasterDetailPage
    {
        /// <summary>
        /// Static, so it is shared by every MenuPage instance. With a count of one, only one queued
        /// UI action runs at a time, so alerts and snackbars never overlap.
        /// </summary>
        private static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        public MenuPage()
        {
            InitializeComponent();
            StatusUpdater.Disconnect();
            SubscribeStatusUpdate();

            var detailPage = new NavigationPage(new DeviceList());
            Detail = detailPage;

            IsPresented = false;

            // GetRoles is async void, so the constructor carries on without waiting for it. The
            // admin entry may become visible later.
            GetRoles();

            lblUsername.Text = Settings.Username;

            string serverInfo = Constants.BaseApiAddress;
            serverInfo = serverInfo.Substring(serverInfo.IndexOf("://") + 3);
            lblVersion.Text = "ver. " + AppInfo.VersionString + " (" + AppInfo.BuildString + ")\n"
                + serverInfo + "\n"
                + System.Threading.Thread.CurrentThread.CurrentCulture.Name + " | " + System.Threading.Thread.CurrentThread.CurrentUICulture.Name + " | " + System.Globalization.CultureInfo.CurrentCulture.Name;


        }

        private async void GetRoles()
        {
            List<string> roles = new List<string>();

            try
            {
                // Roles stay as the empty list when this call throws.
                roles = await new ApiServices().GetUserRoleList(Settings.AccessToken);
            }
            catch (Exception ex)
            {
                // An Unauthorized failure is recognised only by the exception message matching the
                // enum name "Unauthorized". That sends the app to a fresh login page. Any other
                // exception is swallowed.
                if (ex.Message == System.Net.HttpStatusCode.Unauthorized.ToString())
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
            }

            // Stored even when the list is empty after a failure, overwriting any roles saved
            // earlier.
            Helpers.Settings.UserRoles = roles;

            // The admin entry is only ever switched on here. A later call with fewer roles does
            // not hide it again.
            if(roles.Contains("ADMIN") || roles.Contains("SERVICETECHNICIAN"))
            {
                stackDeviceAdmin.IsVisible = true;
                delimiterDeviceAdmin.IsVisible = true;
            }


        }

        /// <summary>
        /// Queues the action on the UI thread and holds the semaphore until it has finished,
        /// prompt or snackbar included.
        /// </summary>
        internal void InvokeMainThread(Func<Task> action)
        {
            // Returns to the caller at once. The semaphore is awaited inside the UI-thread lambda,
            // so waiting for it does not block the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await semaphoreSlim.WaitAsync();
                try
                {
                    await action();
                }
                finally
                {
                    semaphoreSlim.Release();
                }
            }
            );
        }

        internal System.Threading.Tasks.Task ShowSnackBar(string message)
        {
            // Shown on the application's main page rather than on this page. It stays for 15
            // seconds, and its "OK" action does nothing.
            return (Application.Current.MainPage).DisplaySnackBarAsync(message, "OK", () => Task.CompletedTask, TimeSpan.FromSeconds(15));
        }

        private void SubscribeStatusUpdate()
        {
            StatusUpdater.OnMethod("serviceAccessRequest", async json =>
            {
                ServiceAccessRequest accessRequest = JsonConvert.DeserializeObject<ServiceAccessRequest>(json);

                InvokeMainThread(async () =>
                {
                    // The semaphore is held while this alert is open, so later pushed messages
                    // wait until the user answers and the API call below finishes.
                    bool answer = await DisplayAlert(ResourceHelper.GetText("Service access"),
                        string.Format(ResourceHelper.GetText("User {0} is requesting Service access to device '{1}'"),
                        accessRequest.Requester, accessRequest.UserDeviceName), ResourceHelper.GetText("Yes"), ResourceHelper.GetText("No"));
                    // Sends the yes/no answer for the requesting device. Failures are handled by
                    // ErrorHandler under the title "Error".
                    await Helpers.ErrorHandler.DoActionWithError(async () =>
                        await new ApiServices().SetServiceMenuAccessAsync(answer, accessRequest.UserDeviceId, Settings.AccessToken), "Error");
                });
            });

            StatusUpdater.OnMethod("serviceAccessGranted", json =>
            {
                ServiceAccessRequest accessRequest = JsonConvert.DeserializeObject<ServiceAccessRequest>(json);
                // Only the device name is kept for the queued lambda.
                string deviceName = accessRequest.UserDeviceName;

                InvokeMainThread(async () =>
                {
                    await ShowSnackBar(string.Format(ResourceHelper.GetText("Service access Granted for device '{0}'"), deviceName));

                    // Static flag on ParametersList, set only after the snackbar task has
                    // completed.
                    ParametersList.sRefreshOnAppearing = true;
                });
            });
            StatusUpdater.OnMethod("serviceAccessDenied", json =>
            {
                ServiceAccessRequest accessRequest = JsonConvert.DeserializeObject<ServiceAccessRequest>(json);
                string deviceName = accessRequest.UserDeviceName;
                InvokeMainThread(async () =>
                {
                    await ShowSnackBar(string.Format(ResourceHelper.GetText("Service access Denied for device '{0}'"), deviceName));
                    ParametersList.sRefreshOnAppearing = true;
                });
            });

            StatusUpdater.OnMethod("systemMessage", json =>
            {
                // The snackbar text is whatever SystemMessage.ToString() produces.
                SystemMessage message = JsonConvert.DeserializeObject<SystemMessage>(json);
                InvokeMainThread(async () =>
                {
                    await ShowSnackBar(message.ToString());
                });
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            System.Diagnostics.Debug.WriteLine("WS GLOBAL CLOSE");
            // Closes the status channel whenever this page disappears. Handlers are registered
            // only in the constructor.
            StatusUpdater.Disconnect();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        void onAccountSettingsClicked(System.Object sender, System.EventArgs eventArgs)
        {
            var detailPage = new NavigationPage(new AccountSettingsPage());
            Detail = detailPage;
            // Roles are fetched again each time account settings are opened.
            GetRoles();
            IsPresented = false;
        }

        void onDeviceListMenuClicked(System.Object sender, System.EventArgs eventArgs)
        {
            var detailPage = new NavigationPage(new DeviceList());
            Detail = detailPage;
            IsPresented = false;
        }
        void onDeviceAdminListMenuClicked(System.Object sender, System.EventArgs eventArgs)
        {
            var detailPage = new NavigationPage(new DeviceAdminPage());
            Detail = detailPage;
            IsPresented = false;
        }

        void onWifiMenuClicked(System.Object sender, System.EventArgs eventArgs)
        {
            var detailPage = new NavigationPage(new WiFiList());
            Detail = detailPage;
            IsPresented = false;
        }

        void onLogOutClicked(System.Object sender, System.EventArgs eventArgs)
        {
            // Settings are cleared before the login page replaces this shell as the main page.
            Settings.Logout();
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Tapping opens TestPage in the detail area and closes the menu.
            var detailPage = new NavigationPage(new TestPage());
            Detail = detailPage;
            IsPresented = false;

        }
    }

}
