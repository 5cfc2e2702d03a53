/*
 * Edits one start-time and temperature entry of a WeeklyProgram in place and saves the whole
 * program through ApiServices. The constructor receives the device id, the program and the entry's
 * index, while the page's BindingContext holds the WeeklyProgramValue that the tap handlers
 * change. OK and Remove both change the chosen array entry, sort the array and send the program,
 * inside NavigationHelper.PopPage. On failure the entry is restored through a reference kept
 * before sorting; on success NotifyAllChanged is raised.
 */
using System;
using alraBex.Helpers;
using alraBex.Services;
using alraBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeeklyProgramEditPage : ContentPage
    {
        /// <summary>
        /// Shared program object whose WeeklyProgramValues array is changed in place by OK and
        /// Remove.
        /// </summary>
        private WeeklyProgram _weeklyProgram;
        /// <summary>
        /// Position in WeeklyProgramValues of the entry this page edits, valid only until the array
        /// is sorted.
        /// </summary>
        private int _programIndex;
        public string DeviceId { get; set; }

        public WeeklyProgramEditPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the arguments only; BindingContext is not set here.
        /// </summary>
        public WeeklyProgramEditPage(string deviceId, WeeklyProgram weeklyProgram, int programIndex) : this()
        {
            DeviceId = deviceId;
            _weeklyProgram = weeklyProgram;
            _programIndex = programIndex;
        }

        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.PopPage(this, async () =>
            {
                WeeklyProgramValue weeklyProgramVal = this.BindingContext as WeeklyProgramValue;
                
                // When neither time nor temperature changed and lblError shows no text, nothing is
                // sent: the page pops itself and the action returns false.
                if (_weeklyProgram.WeeklyProgramValues[_programIndex].StartTime == weeklyProgramVal.StartTime && _weeklyProgram.WeeklyProgramValues[_programIndex].Temp == weeklyProgramVal.Temp && String.IsNullOrEmpty(lblError.Text))
                {
                    await Navigation.PopAsync();
                    return false;
                }

                for (int i = 0; i < _weeklyProgram.WeeklyProgramValues.Length; i++)
                {
                    // Only TimeOfDay is compared, so two entries whose StartTime differs only in
                    // the date part count as duplicates and the save is refused.
                    if (i != _programIndex && _weeklyProgram.WeeklyProgramValues[i].StartTime.TimeOfDay == weeklyProgramVal.StartTime.TimeOfDay)
                    {
                        await DisplayAlert(ResourceHelper.GetText("Error"), ResourceHelper.GetText("Period with the same start time already exists"), ResourceHelper.GetText("Ok"));
                        return false;
                    }
                }

                // Old values are kept so a failed save can undo the edit.
                DateTime oldStartTime = _weeklyProgram.WeeklyProgramValues[_programIndex].StartTime;
                double oldTemp = _weeklyProgram.WeeklyProgramValues[_programIndex].Temp;
                _weeklyProgram.WeeklyProgramValues[_programIndex].StartTime = weeklyProgramVal.StartTime;
                _weeklyProgram.WeeklyProgramValues[_programIndex].Temp = weeklyProgramVal.Temp;

                
                // The reference is taken before sorting because SortValues can move the entry,
                // after which _programIndex may point at a different one.
                WeeklyProgramValue editedProgram = _weeklyProgram.WeeklyProgramValues[_programIndex];
                _weeklyProgram.SortValues();

                // The whole program is sent, not just the edited entry, and the returned flag
                // decides whether the edit is kept or undone.
                bool success = await ErrorHandler.DoActionWithError(async () => 
                {
                    return await new ApiServices().SetWeeklyProgramAsync(DeviceId, _weeklyProgram, Settings.AccessToken);
                }, "Error");

                if (!success)
                {
                    // Restores through the saved reference, then sorts again so the array is back
                    // in the order the list shows.
                    editedProgram.StartTime = oldStartTime;
                    editedProgram.Temp = oldTemp;
                    _weeklyProgram.SortValues();
                }
                else
                {
                    // After a successful save, change notifications are raised for the sorted
                    // program.
                    _weeklyProgram.NotifyAllChanged();
                }

                // Returns true after both a failed and a successful save.
                return true;
            }, false);
        }

        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.PopPage(this, null, false);
        }

        private void TimeDecreaseLargeTap_Tapped(object sender, EventArgs e)
        {
            WeeklyProgramValue weeklyProgramVal = this.BindingContext as WeeklyProgramValue;
            // Steps use DateTime arithmetic, so crossing midnight changes the date part as well:
            // 23:30 plus one hour gives 00:30 of the next day.
            weeklyProgramVal.StartTime -= TimeSpan.FromHours(1);
        }

        private void TimeDecreaseTap_Tapped(object sender, EventArgs e)
        {
            WeeklyProgramValue weeklyProgramVal = this.BindingContext as WeeklyProgramValue;
            weeklyProgramVal.StartTime -= TimeSpan.FromMinutes(15);
        }

        private void TimeIncreaseLargeTap_Tapped(object sender, EventArgs e)
        {
            WeeklyProgramValue weeklyProgramVal = this.BindingContext as WeeklyProgramValue;
            weeklyProgramVal.StartTime += TimeSpan.FromHours(1);
        }

        private void TimeIncreaseTap_Tapped(object sender, EventArgs e)
        {
            WeeklyProgramValue weeklyProgramVal = this.BindingContext as WeeklyProgramValue;
            weeklyProgramVal.StartTime += TimeSpan.FromMinutes(15);
        }

        private void TempDecreaseLargeTap_Tapped(object sender, EventArgs e)
        {
            WeeklyProgramValue weeklyProgramVal = this.BindingContext as WeeklyProgramValue;
            // Temperature moves in steps of 2, with no bounds checked here.
            weeklyProgramVal.Temp -= 2;
        }

        private void TempIncreaseLargeTap_Tapped(object sender, EventArgs e)
        {
            WeeklyProgramValue weeklyProgramVal = this.BindingContext as WeeklyProgramValue;
            weeklyProgramVal.Temp += 2;
        }

        private async void btnRemove_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.PopPage(this, async () =>
            {
                DateTime oldStartTime = _weeklyProgram.WeeklyProgramValues[_programIndex].StartTime;
                double oldTemp = _weeklyProgram.WeeklyProgramValues[_programIndex].Temp;
                // Removal keeps the entry in the array and marks it by setting StartTime to
                // DateTime.MinValue, leaving Temp unchanged; the array length stays the same.
                _weeklyProgram.WeeklyProgramValues[_programIndex].StartTime = DateTime.MinValue;

                // Taken before sorting for the same reason as in the OK handler, since the marked
                // entry can move.
                WeeklyProgramValue editedProgram = _weeklyProgram.WeeklyProgramValues[_programIndex];
                _weeklyProgram.SortValues();

                bool success = await ErrorHandler.DoActionWithError(async () =>
                {
                    return await new ApiServices().SetWeeklyProgramAsync(DeviceId, _weeklyProgram, Settings.AccessToken);
                }, "Error");

                if (!success)
                {
                    // Restoring StartTime brings the entry back from DateTime.MinValue, and
                    // sorting again returns it to its place in the order.
                    editedProgram.StartTime = oldStartTime;
                    editedProgram.Temp = oldTemp;
                    _weeklyProgram.SortValues();
                }
                else
                {
                    _weeklyProgram.NotifyAllChanged();
                }

                return true;
            }, false);
        }

    }
}
