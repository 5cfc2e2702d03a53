/*
 * Shows usage statistics for one device through a view model that is built the first time the page
 * appears. The device id from the constructor is held until OnAppearing creates the view model,
 * starts the day load and sets it as the binding context. Pull-to-refresh and the Day/Month radio
 * buttons then reload data through that binding context, so they rely on OnAppearing having run
 * first.
 */
using System;
using Syncfusion.SfChart.XForms;
using alraBex.Helpers;
using alraBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfPullToRefresh.XForms;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsSollaVio : ContentPage
    {
        string _deviceId;

        /// <summary>
        /// Leaves _deviceId null and does not attach the refresh handler.
        /// </summary>
        public StatisticsSollaVio() 
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent before pullToRefresh is used.
        /// </summary>
        public StatisticsSollaVio(string deviceId) : this()
        {
            this.pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            _deviceId = deviceId;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!_loaded)
            {
                var viewmodel = new UsageStatisticsViewModelSollaVio(_deviceId);
                viewmodel.LoadDayData();
                BindingContext = viewmodel;
                _loaded = true;
            }
        }

        /// <summary>
        /// Keeps repeat appearances from replacing the view model and its loaded data.
        /// </summary>
        bool _loaded = false;
        async void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            (sender as SfPullToRefresh).IsRefreshing = true;
            var usageStatisticsViewModel = BindingContext as UsageStatisticsViewModelSollaVio;
            // Ranges other than Day or Month reload nothing, but the spinner is still cleared.
            switch (usageStatisticsViewModel.StatsRange)
            {
                case StatsRangeEnum.Day:
                    usageStatisticsViewModel.SollaVioDayLogs = null;
                    await usageStatisticsViewModel.LoadDayData();
                    break;

                case StatsRangeEnum.Month:
                    usageStatisticsViewModel.SollaVioMonthLogs = null;
                    await usageStatisticsViewModel.LoadMonthData();
                    break;
            }
            (sender as SfPullToRefresh).IsRefreshing = false;
        }

        async void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged also fires for the button being unchecked, so returning here gives
            // one load per switch.
            if (!e.Value)
                return;

            RadioButton rb = sender as RadioButton;

            // Values other than "Day" or "Month" do nothing.
            switch (rb.Value as string)
            {
                case "Day":
                    await (BindingContext as UsageStatisticsViewModelSollaVio).LoadDayData();
                    break;

                case "Month":
                    await (BindingContext as UsageStatisticsViewModelSollaVio).LoadMonthData();
                    break;
            }
        }

        private void Chart_SelectionChanged(object sender, ChartSelectionEventArgs e)
        {
            var model = BindingContext as UsageStatisticsViewModelSollaVio;

            if (model.StatsRange == StatsRangeEnum.Day)
            {
            }
            else if (model.StatsRange == StatsRangeEnum.Month)
            {
            }
        }
    }
}
