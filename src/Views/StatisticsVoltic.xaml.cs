/*
 * Shows one device's usage statistics: the constructor keeps the device id and hooks up
 * pull-to-refresh, and the first appearance builds a view model for that device, starts its day
 * data load and makes it the binding context. The refresh and radio-button handlers then call that
 * view model's loaders for the chosen range. They read BindingContext as that view model, so they
 * depend on OnAppearing having run first.
 */
using System;
using Syncfusion.SfChart.XForms;
using alraBex.Helpers;
using alraBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RadioButton = Xamarin.Forms.RadioButton;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsVoltic : ContentPage
    {
        /// <summary>
        /// Makes sure the view model is built only once per page instance, so showing the page
        /// again keeps the loaded data and the selected range.
        /// </summary>
        private bool _loaded = false;
        private string _deviceId;

        public StatisticsVoltic(string deviceId)
        {
            InitializeComponent();
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            _deviceId = deviceId;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_loaded) // Only once, if the VM hasn't been loaded yet
            {
                var viewmodel = new UsageStatisticsViewModel(_deviceId);
                viewmodel.LoadDayData();
                BindingContext = viewmodel;
                _loaded = true;
            }
        }
        /// <summary>
        /// The refresh indicator is switched off only after the awaited load returns.
        /// </summary>
        async void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            (sender as Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh).IsRefreshing = true;
            
            UsageStatisticsViewModel viewModel = BindingContext as UsageStatisticsViewModel;
            switch (viewModel.StatsRange)
            {
                // Only the log collection for the range currently shown is set to null and
                // reloaded.
                case StatsRangeEnum.Day: viewModel.VolticDayLogs = null; await viewModel.LoadDayData(); break;
                case StatsRangeEnum.Month: viewModel.VolticMonthLogs = null; await viewModel.LoadMonthData(); break;
                case  StatsRangeEnum.Year: viewModel.VolticYearLogs = null; await viewModel.LoadYearData(); break;
            }

           (sender as Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh).IsRefreshing = false;
        }
        private async void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged fires for the button being unchecked as well as the one being
            // checked, so this return gives one load per selection.
            if (!e.Value)
                return;

            // Get the RadioButton that raised the event.
            var radioButton = sender as RadioButton;
            // Any value other than these three strings loads nothing.
            switch (radioButton.Value as string)
            {
                case "Day": await (BindingContext as UsageStatisticsViewModel).LoadDayData(); break;
                case "Month": await (BindingContext as UsageStatisticsViewModel).LoadMonthData(); break;
                case "Year": await (BindingContext as UsageStatisticsViewModel).LoadYearData(); break;
            }
        }

        private void Chart_SelectionChanged(object sender, ChartSelectionEventArgs e)
        {
            UsageStatisticsViewModel model = (this.BindingContext as UsageStatisticsViewModel);

            if (model.StatsRange == StatsRangeEnum.Day)
            {

            }
            else if (model.StatsRange == StatsRangeEnum.Month)
            {

            }
        }
    }
}
