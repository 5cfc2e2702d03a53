/*
 * Code-behind for a page that lists a device's weekly programs. It creates the list view model
 * once, on first appearance, using the device id passed to the constructor, and reloads that model
 * on pull-to-refresh. Taps on one of four timer slots open an edit page for that slot. The enable
 * and weekday buttons change the bound program at once, send the whole program to the API, and
 * undo the change if the call reports failure.
 */
using System;
using System.Linq;
using alraBex.Helpers;
using alraBex.ViewModels;
using alraBex.Services;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeeklyTimerPage : ContentPage
    {
        private string _deviceId;
        /// <summary>
        /// Keeps OnAppearing from replacing the view model and its loaded data each time the page
        /// comes back from the edit page.
        /// </summary>
        private bool _loaded = false;

        public WeeklyTimerPage()
        {
            InitializeComponent();
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
        }

        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            (sender as SfPullToRefresh).IsRefreshing = true;

            // The refresh indicator stays on until LoadData completes.
            await (BindingContext as WeeklyProgramListViewModel).LoadData();

            (sender as SfPullToRefresh).IsRefreshing = false;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML and the refresh handler are set up
        /// before the id is stored.
        /// </summary>
        public WeeklyTimerPage(string deviceId) : this()
        {
            _deviceId = deviceId;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_loaded)
            {
                BindingContext = new WeeklyProgramListViewModel(_deviceId);
                _loaded = true;
            }
        }

        private void WeekTimer0_Tapped(object sender, EventArgs e)
        {
            ShowEditPage(sender, 0);
        }

        private void WeekTimer1_Tapped(object sender, EventArgs e)
        {
            ShowEditPage(sender, 1);
        }

        private void WeekTimer2_Tapped(object sender, EventArgs e)
        {
            ShowEditPage(sender, 2);
        }

        private void WeekTimer3_Tapped(object sender, EventArgs e)
        {
            ShowEditPage(sender, 3);
        }

        private async void ShowEditPage(object sender, int index)
        {
            try
            {
                // Tap feedback fades to half opacity and back; the second fade is not awaited, so
                // navigation starts while it restores. Any exception here is swallowed so that
                // navigation still happens.
                var layout = (StackLayout)sender;
                await layout.FadeTo(0.5, 80);
                layout.FadeTo(1, 80);
            }
            catch (Exception) { }

            await NavigationHelper.PushPage(this, () => 
            {
                var item = (sender as BindableObject).BindingContext as WeeklyProgram;
                var page = new WeeklyProgramEditPage(_deviceId, item, index);
                // A slot whose time of day is 00:00 counts as unset, and it gets a start 15
                // minutes after the latest start among all slots, so a latest start of 18:00 gives
                // 18:15. Otherwise the slot keeps its own start.
                var startTime = item.WeeklyProgramValues[index].StartTime.TimeOfDay != TimeSpan.FromSeconds(0) ? item.WeeklyProgramValues[index].StartTime : item.WeeklyProgramValues.Select(v => v.StartTime).Max() + TimeSpan.FromMinutes(15);
                // The third argument is true only when the slot already had a non-midnight start
                // time.
                var value = new WeeklyProgramValue(startTime, item.WeeklyProgramValues[index].Temp, item.WeeklyProgramValues[index].StartTime.TimeOfDay != TimeSpan.FromSeconds(0));
                page.BindingContext = value;
                return page;
            }, false);
        }

        private async void EnabledButton_Clicked(object sender, EventArgs e)
        { 
            var weeklyProgram = (sender as BindableObject)?.BindingContext as WeeklyProgram;

            // The flag is flipped before the request so the button responds at once; the check
            // below reverts it if the API call fails.
            weeklyProgram.IsEnabled = !weeklyProgram.IsEnabled;

            var success = await ErrorHandler.DoActionWithError(async () =>
            {
                return await new ApiServices().SetWeeklyProgramAsync(_deviceId, weeklyProgram, Settings.AccessToken);
            }, "Error");

            if (!success)
                weeklyProgram.IsEnabled = !weeklyProgram.IsEnabled;
        }

        /// <summary>
        /// The handlers below pass 0 for BtnMo through 6 for BtnSu.
        /// </summary>
        private async void WeekdayButtonClicked(object sender, int index)
        {
            var weeklyProgram = (sender as BindableObject)?.BindingContext as WeeklyProgram;

            weeklyProgram.ToggleWeekday(index);

            var success = await ErrorHandler.DoActionWithError(async () =>
            {
                return await new ApiServices().SetWeeklyProgramAsync(_deviceId, weeklyProgram, Settings.AccessToken);
            }, "Error");

            // Toggling the same weekday again restores the state from before the click.
            if (!success)
                weeklyProgram.ToggleWeekday(index);
        }

        private void BtnMo_Clicked(object sender, EventArgs e)
        {
            WeekdayButtonClicked(sender, 0);
        }

        private void BtnTu_Clicked(object sender, EventArgs e)
        {
            WeekdayButtonClicked(sender, 1);
        }

        private void BtnWe_Clicked(object sender, EventArgs e)
        {
            WeekdayButtonClicked(sender, 2);
        }

        private void BtnTh_Clicked(object sender, EventArgs e)
        {
            WeekdayButtonClicked(sender, 3);
        }

        private void BtnFr_Clicked(object sender, EventArgs e)
        {
            WeekdayButtonClicked(sender, 4);
        }

        private void BtnSa_Clicked(object sender, EventArgs e)
        {
            WeekdayButtonClicked(sender, 5);
        }

        private void BtnSu_Clicked(object sender, EventArgs e)
        {
            WeekdayButtonClicked(sender, 6);
        }
    }
}
