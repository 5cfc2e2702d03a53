using System;

using alraBex.ViewModels;
using Xamarin.Forms;

namespace alraBex.Views
{
    public partial class EventsList : ContentPage
    {
        private string _deviceId;
        /// <summary>
        /// Set after the first appearance so the view model is created and its records loaded once,
        /// not each time the page reappears.
        /// </summary>
        private bool _loaded = false;

        public EventsList()
        {
            InitializeComponent();
        }

        public EventsList(string deviceId) : this()
        {
            // Pull-to-refresh reloads records through the bound view model, then clears
            // IsRefreshing to end the refresh indicator.
            listViewEvents.RefreshCommand = new Command(async () =>
              {
                  await (this.BindingContext as ServicePageViewModel).LoadRecordsData();
                  listViewEvents.IsRefreshing = false;
              });
            _deviceId = deviceId;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!_loaded)
            {
                ServicePageViewModel viewModel = new ServicePageViewModel(_deviceId, null);
                // Started without awaiting, so BindingContext is assigned while records may still
                // be loading.
                viewModel.LoadRecordsData();
                BindingContext = viewModel;
                _loaded = true;
            }
        }
    }
}
