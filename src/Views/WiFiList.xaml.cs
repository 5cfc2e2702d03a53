/*
 * Code-behind for a page that fills its list with Wi-Fi networks from the platform's IWifiManager
 * and hides the loading spinner once the list is set.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using alraBex.Helpers;
using alraBex.Services;
using alraBex.ViewModels;

namespace alraBex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WiFiList : ContentPage
	{
		
		public WiFiList()
		{
			InitializeComponent();
            // The Task is discarded, so the page is shown while the scan is still running.
            var _ = PopulateListView(lvWifi);
		}

		private async Task PopulateListView(ListView lvWifi)
		{
			// DependencyService resolves the platform-specific IWifiManager registered for the
			// running OS.
			var result = await DependencyService.Get<IWifiManager>().GetWifiNetworks();
			lvWifi.ItemsSource = result;

			// The spinner is stopped only after ItemsSource has been assigned.
			actLoading.IsRunning = false;
			actLoading.IsVisible = false;
		}
	}
}
