/*
 * Runs a camera barcode scanner as a full-screen modal page with a text overlay, a close button
 * and a torch toggle. A scan turns analysis off, stores the text in ResultBarcode, raises
 * BarcodeScanned and pops the modal page. Closing pops it with an empty result and raises no
 * event. The camera scans only while the page is shown.
 */
using alraBex.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Svg;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace alraBex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class CameraScanPage : ContentPage
	{
		ZXingScannerView zxing;
		ZXingDefaultOverlay overlay;

		public string ResultBarcode { get; private set; }

		public CameraScanPage()
		{
			On<iOS>().SetUseSafeArea(true);

			zxing = new ZXingScannerView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				AutomationId = "zxingScannerView",
			};
			// Analysis is turned off first so that later frames do not report again before the
			// pop. ResultBarcode is set before the event fires, so handlers can already read it.
			zxing.OnScanResult += (result) =>
				Device.BeginInvokeOnMainThread(async () =>
				{
					zxing.IsAnalyzing = false;
					ResultBarcode = result.Text;
					OnBarcodeScanned(new BarcodeEventArgs() { Barcode = result.Text });
					await Navigation.PopModalAsync().ConfigureAwait(false);
				});


			overlay = new ZXingDefaultOverlay
			{
				TopText = string.Empty,
				BottomText = ResourceHelper.GetText("Scan the device QR code"),
				ShowFlashButton = zxing.HasTorch,
				AutomationId = "zxingDefaultOverlay",
			};
			ImageSource closeButtonImage = SvgImageSource.FromSvgResource("svg_icons.arrow.svg",0, 32);
			var closeButton = new Button
			{
				ImageSource = closeButtonImage,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Color.Transparent,
				AutomationId = "zxing_CloseButton",
				WidthRequest = 32,
				HeightRequest = 32,
				Margin = new Thickness(10,20,10,10)
			};
			closeButton.Clicked += (object sender, System.EventArgs e) =>
				Device.InvokeOnMainThreadAsync(async () =>
				  {
					  zxing.IsAnalyzing = false;
					  // The empty string is how this path shows it was cancelled rather than
					  // scanned.
					  ResultBarcode = string.Empty;
					  await Navigation.PopModalAsync().ConfigureAwait(false);
				  });
			// Cell 0,0 places the button in the overlay's top-left corner, over the camera view.
			overlay.Children.Add(closeButton, 0, 0);

			overlay.BindingContext = overlay;
			// The flash button only appears when the scanner reports a torch.
			overlay.FlashButtonClicked += (sender, e) => { zxing.IsTorchOn = !zxing.IsTorchOn; };

			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					zxing,
					overlay
				}
			};

			Content = grid;
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			zxing.IsScanning = true;
		}

		protected override void OnDisappearing()
		{
			zxing.IsScanning = false;
			base.OnDisappearing();
		}
		public event BarcodeEventHandler BarcodeScanned;

		private void OnBarcodeScanned(BarcodeEventArgs e)
		{
			// Checking for subscribers first keeps a scan without any handlers from throwing.
			if (BarcodeScanned is object)
				BarcodeScanned(this, e);
		}
	}
}
