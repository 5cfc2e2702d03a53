/*
 * Shows a device's sensor details in collapsible groups and keeps their values current through a
 * websocket loop that reconnects until the page disappears. OnAppearing binds a view model once,
 * starts loading details and starts the loop unless one is already running. OnDisappearing sets
 * requestDisconnect, stops the current connection and saves which groups are expanded. That
 * expansion state is packed into a BitVector32, one bit per group in display order, and persisted
 * in Settings.SensorDataGroups so later visits reopen the same groups.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WebSocketManager.Client;
using WebSocketManager.Common;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using alraBex.Helpers;
using alraBex.ViewModels;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SensorDataPage : ContentPage
    {
        private string _deviceId;
        /// <summary>
        /// Bit n records whether the n-th group of InfoDetailsGrouped is expanded; it is read from
        /// settings in the constructor and written back by SaveExpandedState.
        /// </summary>
        private BitVector32 _expandedGroupsVector;
        /// <summary>
        /// Static, so these are shared across page instances; each loop pass replaces both.
        /// </summary>
        private static Connection _connection;
        private static StringMethodInvocationStrategy _strategy;
        private bool requestDisconnect;
        /// <summary>
        /// True while ConnectToWebSocket's loop runs, so OnAppearing does not start a second loop.
        /// </summary>
        private bool _loopRunning = false;
        /// <summary>
        /// The view model is created and bound only on the first appearance; later appearances
        /// reuse it.
        /// </summary>
        private bool _loaded = false;
        private bool _displayAddButton = false;

        string culture;

        public SensorDataPage()
        {
            InitializeComponent();

            // Two-letter language code, sent as the Lang query parameter of the websocket address.
            culture = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        public SensorDataPage(string deviceId, bool displayAddButton = false) : this()
        {
            _deviceId = deviceId;
            _displayAddButton = displayAddButton;

            _expandedGroupsVector = new BitVector32(Settings.SensorDataGroups);
        }

        private async void ConnectToWebSocket()
        {
            // OnAppearing sets BindingContext before it calls this method, so the view model is
            // available here.
            var viewModel = BindingContext as ServicePageViewModel;

            // Loops until OnDisappearing sets requestDisconnect; each pass builds a fresh strategy
            // and connection and waits two seconds before reconnecting, after a failed connect too.
            _loopRunning = true;
            while (!requestDisconnect)
            {
                // Set at the start of every pass and cleared when the first updateDeviceData
                // message arrives.
                viewModel.IsReconnecting = true;
                try
                {
                    _strategy = new StringMethodInvocationStrategy();
                    _connection = new Connection(_strategy);

                    _strategy.On("updateDeviceData", (arguments) =>
                    {
                        Debug.WriteLine($"updateStatus called with: {arguments[0]}");

                        var viewModel = BindingContext as ServicePageViewModel;
                        viewModel.IsReconnecting = false;

                        var targetList = viewModel.InfoDetailViewModelList;
                        // If details have not loaded yet, this message only starts a load and its
                        // values are dropped.
                        if (targetList == null)
                        {
                            viewModel.IsLoading = true;
                            viewModel.LoadInfoDetails(_expandedGroupsVector);
                            return;
                        }

                        var latestInfoDetails = JsonConvert.DeserializeObject<InfoDetailViewModel[]>(arguments[0] as string);

                        // Values are applied on the main thread because they feed bound UI. Each
                        // detail takes the Value with the same DetailId, so a detail missing from
                        // the message gets null.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            foreach (var targetDetail in targetList)
                                targetDetail.Value = latestInfoDetails.Where(d => d.DetailId == targetDetail.DetailId).FirstOrDefault()?.Value;
                        });
                    });

                    _strategy.On("updateStatus", (args) =>
                    {
                    });

                    var header = new AuthenticationHeaderValue("Bearer", Settings.AccessToken);

                    // After this awaited call returns, the loop waits two seconds and then
                    // connects again.
                    await _connection.StartConnectionAsync($"{Constants.BaseWebsocketAddress}/wsDeviceUpdates?deviceId={_deviceId}&byDev=1&Lang={culture}",
                        (s) =>
                        {
                            // The access token is read from Settings on every pass.
                            s.Options.SetRequestHeader("Authorization", header.ToString());
                        });

                    if (!requestDisconnect)
                        await Task.Delay(2000);
                }
                catch (Exception ex)
                {
                    if (!requestDisconnect)
                        await Task.Delay(2000);
                }
            }

            _loopRunning = false;
            viewModel.IsReconnecting = false;
        }

        async void PullToRefresh_Refreshing(System.Object sender, System.EventArgs args)
        {
            // Saving first means the reload receives the groups' current expanded state.
            SaveExpandedState();

            (sender as Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh).IsRefreshing = true;

            await (BindingContext as ServicePageViewModel).LoadInfoDetails(_expandedGroupsVector);

            (sender as Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh).IsRefreshing = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            requestDisconnect = false;

            if (!_displayAddButton)
            {
                // The Add item is found by its localized text, so it is removed only if that text
                // matches.
                var addMenuItem = ToolbarItems.Where(p => p.Text == ResourceHelper.GetText("Add")).FirstOrDefault();
                if (addMenuItem != null)
                {
                    ToolbarItems.Remove(addMenuItem);
                }
            }

            if (!_loaded)
            {
                var viewModel = new ServicePageViewModel(_deviceId, null);
                viewModel.LoadInfoDetails(_expandedGroupsVector);

                BindingContext = viewModel;
                _loaded = true;
            }

            // A loop still in its delay or stopping its connection carries on with the cleared
            // flag, so a second one is not started beside it.
            if (!_loopRunning)
                ConnectToWebSocket();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            requestDisconnect = true;

            var viewModel = BindingContext as ServicePageViewModel;
            if (viewModel != null)
            {
                viewModel.IsReconnecting = false;
            }

            SaveExpandedState();

            try
            {
                try
                {
                    // The returned task is not awaited, so disappearing does not wait for the
                    // connection to close.
                    _connection.StopConnectionAsync();
                }
                catch (Exception ex)
                {
                }
            }
            finally
            {
                _connection = null;
            }
        }

        private void SaveExpandedState()
        {
            var viewModel = BindingContext as ServicePageViewModel;

            // CreateMask() yields bit 1 and CreateMask(mask) the next bit up. With three groups
            // the masks are 1, 2 and 4; if only the second group is expanded, Data becomes 2.
            var mask = BitVector32.CreateMask();
            foreach (Grouping<string, InfoDetailViewModel> grouping in viewModel.InfoDetailsGrouped)
            {
                _expandedGroupsVector[mask] = grouping.IsExpand;
                mask = BitVector32.CreateMask(mask);
            }

            Settings.SensorDataGroups = _expandedGroupsVector.Data;
        }

        /// <summary>
        /// Flips IsExpand on the group bound to the tapped header.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ((sender as BindableObject).BindingContext as Grouping<string, InfoDetailViewModel>).IsExpand = !((sender as BindableObject).BindingContext as Grouping<string, InfoDetailViewModel>).IsExpand;
        }

        private void addMenuItem_Activated(System.Object sender, System.EventArgs e)
        {
            // Opens AddDevice for this page's device id.
            Navigation.PushAsync(new AddDevice(_deviceId));
        }
    }
}
