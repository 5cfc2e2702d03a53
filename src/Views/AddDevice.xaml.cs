/*
 * Lets the user enter a device id, either passed in or taken from a camera barcode scan. Scanning
 * first secures camera permission, then opens a scanner page modally whose results fill the id
 * field.
 */
using System;
using Xamarin.Essentials;
using System.Threading.Tasks;
using ZXing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using alraBex.ViewModels;
using Syncfusion.XForms.TextInputLayout;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDevice : ContentPage
    {
        /// <summary>
        /// Static, so shared by every instance; false while a scan is being started.
        /// </summary>
        static bool sCanExecute = true;
        public AddDevice(string deviceId = null)
        {
            InitializeComponent();

            if (deviceId != null)
            {
                txtDeviceId.Text = deviceId;
                // A supplied id is locked against editing.
                txtDeviceId.IsEnabled = false;
            }
        }

        async void scanButton_Clicked(object sender, EventArgs e)
        {
            if (sCanExecute)
            {
                sCanExecute = false;

                if (await CheckAndRequestPermissionAsync())
                {
                    CameraScanPage customScanPage = new CameraScanPage();
                    customScanPage.BarcodeScanned += (s, ea) =>
                    {
                        Device.InvokeOnMainThreadAsync(() =>
                        {
                            string barcode = ea.Barcode;
                            // Keeps the last 10 characters: a 14-character code gives
                            // Substring(4), while an 8-character code stays whole.
                            txtDeviceId.Text = barcode.Substring(barcode.Length > 10 ? barcode.Length - 10 : 0);
                        });
                    };

                    await Navigation.PushModalAsync(customScanPage).ConfigureAwait(false);
                }

                // Reset after the modal push completes or permission is refused.
                sCanExecute = true;
            }
        }

        public static async Task<bool> CheckAndRequestPermissionAsync()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            // Asks the user only when the permission is not already granted.
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }

            return (status == PermissionStatus.Granted);
        }
    }
}
