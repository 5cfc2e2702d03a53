/*
 * Drives a pellet usage chart for one device that pages through day and month logs, each fetched
 * once through ApiServices and kept for later switches. A Load method fetches its list while it is
 * null, points its index at the newest entry, fills the chart through the matching Update method
 * and records the active range in StatsRange. The arrow commands move the active index; its setter
 * checks bounds, rebuilds ChartData, the title and the fuel label, and raises the arrow
 * notifications. A StatsRange other than Day or Month, such as Year, leaves both arrows disabled
 * and the commands idle.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Input;
using alraBex.Helpers;
using alraBex.Services;
using Xamarin.Forms;

namespace alraBex.ViewModels
{
    public class UsageStatisticsViewModelSollaVio : INotifyPropertyChanged
    {
        #region Bindings

        bool _isLoading;
        bool _isError;
        string _errorMessage;
        string _deviceId;
        string _xaxistitle;
        string _chartTitle;
        string _fuelLabel;
        /// <summary>
        /// Energy axis bound taken from all logs of the active range, not only the shown one, so
        /// paging keeps the scale.
        /// </summary>
        decimal _energyMax;
        /// <summary>
        /// Null until fetched, or after a fetch returned null; a Load method fetches only in that
        /// state, while an empty list is kept and not fetched again.
        /// </summary>
        IList<SollaVioLog> _dayLogs;
        IList<SollaVioLog> _monthLogs;

        public ObservableCollection<UsageChartDataPointSollaVio> _chartData { get; set; }
        public ObservableCollection<UsageChartDataPointSollaVio> ChartData
        {
            get => _chartData;
            set
            {
                _chartData = value;
                NotifyPropertyChanged();
            }
        }

        public String XAxisTitle
        {
            get => _xaxistitle;
            set
            {
                _xaxistitle = value;
                NotifyPropertyChanged();
            }
        }

        public String ChartTitle
        {
            get => _chartTitle;
            set
            {
                _chartTitle = value;
                NotifyPropertyChanged();
            }
        }

        public String FuelLabel
        {
            get => _fuelLabel;
            set
            {
                _fuelLabel = value;
                NotifyPropertyChanged();
            }
        }

        public decimal EnergyMax
        {
            get => _energyMax;
            set
            {
                _energyMax = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Raises no change event; each Load method sets it and then raises IsLeftEnabled and
        /// IsRightEnabled itself.
        /// </summary>
        public StatsRangeEnum StatsRange { get; set; } = StatsRangeEnum.Day;

        /// <summary>
        /// Link on statistics data navigation to arrow enabling determine
        /// </summary>
        public Boolean IsLeftEnabled
        {
            get
            {

                // True only with two or more logs and the index past the first entry, e.g. Count 4
                // with index 2 gives true, index 0 gives false.
                switch (StatsRange)
                {
                    case StatsRangeEnum.Day:
                        return SollaVioDayLogs != null && SollaVioDayLogs.Count > 1 && CurrentDayIndex != 0;
                    case StatsRangeEnum.Month:
                        return SollaVioMonthLogs != null && SollaVioMonthLogs.Count > 1 && CurrentMonthIndex != 0;
                }

                return false;
            }
        }

        /// <summary>
        /// Link on statistics data navigation to arrow enabling determine
        /// </summary>
        public Boolean IsRightEnabled
        {
            get
            {

                // True while a newer entry exists: with Count 4, indexes 0 to 2 enable it and
                // index 3, the one a load selects first, disables it.
                switch (StatsRange)
                {
                    case StatsRangeEnum.Day:
                        return SollaVioDayLogs != null && SollaVioDayLogs.Count > 1 && CurrentDayIndex >= 0 && CurrentDayIndex < SollaVioDayLogs.Count - 1;
                    case StatsRangeEnum.Month:
                        return SollaVioMonthLogs != null && SollaVioMonthLogs.Count > 1 && CurrentMonthIndex >= 0 && CurrentMonthIndex < SollaVioMonthLogs.Count - 1;
                }

                return false;
            }
        }

        public IList<SollaVioLog> SollaVioDayLogs
        {
            get => _dayLogs;
            set
            {
                _dayLogs = value;
                NotifyPropertyChanged();
            }
        }

        public IList<SollaVioLog> SollaVioMonthLogs
        {
            get => _monthLogs;
            set
            {
                _monthLogs = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// -1 until LoadDayData sets it to the last index.
        /// </summary>
        int _currentDayIndex = -1;
        public int CurrentDayIndex
        {
            get => _currentDayIndex;
            set
            {
                // Values outside 0 to Count-1, and any value while no list is loaded, return
                // without change or notification; this stops the arrow commands at both ends.
                if (SollaVioDayLogs == null || value >= SollaVioDayLogs.Count || value < 0)
                    return;

                _currentDayIndex = value;
                // The chart is rebuilt before notifying, so the view reads the new data when the
                // index change arrives.
                UpdateDayChartData();
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(IsLeftEnabled));
                NotifyPropertyChanged(nameof(IsRightEnabled));
                NotifyPropertyChanged(nameof(ChartTitle));
            }
        }

        int _currentMonthIndex = -1;
        public int CurrentMonthIndex
        {
            get => _currentMonthIndex;
            set
            {
                // Same bounds rule and update order as CurrentDayIndex, applied to the month list.
                if (SollaVioMonthLogs == null || value >= SollaVioMonthLogs.Count || value < 0)
                    return;

                _currentMonthIndex = value;
                UpdateMonthChartData();
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(IsLeftEnabled));
                NotifyPropertyChanged(nameof(IsRightEnabled));
                NotifyPropertyChanged(nameof(ChartTitle));
            }
        }

        int _currentYearIndex = -1;

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsError
        {
            get { return _isError; }
            set
            {
                _isError = value;
                NotifyPropertyChanged();
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                NotifyPropertyChanged();
            }
        }
        #endregion

        // Konstruktor
        public UsageStatisticsViewModelSollaVio(string deviceId)
        {
            // Starts in the loading state; the arrow notifications report false while no list is
            // loaded.
            _deviceId = deviceId;
            IsLoading = true;
            NotifyPropertyChanged(nameof(IsLeftEnabled));
            NotifyPropertyChanged(nameof(IsRightEnabled));
        }

        /// <summary>
        /// Shows the day range: fetches the logs when none are cached, selects the newest day on
        /// first load, then sets chart, axis title, range and EnergyMax. An exception sets IsError
        /// and the parsed ErrorMessage; IsLoading is cleared afterwards in both cases.
        /// </summary>
        public async Task LoadDayData()
        {
            try
            {
                IsError = false;
                ErrorMessage = String.Empty;

                if (SollaVioDayLogs == null)
                {
                    IsLoading = true;
                    SollaVioDayLogs = await new ApiServices().GetSollaVioDayUsageStatisticsAsync(_deviceId, Settings.AccessToken);
                }

                if (SollaVioDayLogs != null && SollaVioDayLogs.Any())
                {
                    if (_currentDayIndex < 0)
                    {
                        // The backing field is written so the setter does not rebuild the chart
                        // and notify ahead of the single update below; an index from earlier
                        // paging is kept.
                        _currentDayIndex = SollaVioDayLogs.Count - 1;
                    }

                    UpdateDayChartData();

                    XAxisTitle = ResourceHelper.GetText("Hour");
                    // Set before the notifications, because the arrow getters read it to choose
                    // the list.
                    StatsRange = StatsRangeEnum.Day;

                    NotifyPropertyChanged(nameof(IsLeftEnabled));
                    NotifyPropertyChanged(nameof(IsRightEnabled));

                    // Taken unrounded for days; the Any() check above keeps Max off an empty list,
                    // where it would throw.
                    EnergyMax = SollaVioDayLogs.Max(log => log.MaxEnergy);
                }

                IsLoading = false;
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ApiServices.ParseException(ex);
            }

            IsLoading = false;
        }

        /// <summary>
        /// Uses the log at CurrentDayIndex, or the last log if the index is out of range; it is
        /// reached only with a non-empty list.
        /// </summary>
        private void UpdateDayChartData()
        {
            SollaVioLog log = CurrentDayIndex >= 0 && CurrentDayIndex < SollaVioDayLogs.Count
                ? SollaVioDayLogs[CurrentDayIndex]
                : SollaVioDayLogs.Last();

            ChartData = new ObservableCollection<UsageChartDataPointSollaVio>(log.GetChartDataPoints(SollaVioLog.TypeEnum.Day));
            ChartTitle = log.date.ToString("dd.MM.yy");
            // Sums the log's KGs and formats them with N1, one decimal plus the current culture's
            // group separator, e.g. a sum of 1234.56 gives 1,234.6 in an English culture.
            FuelLabel = $"{ResourceHelper.GetText("Pellets")} {log.KGs.Sum().ToString("N1")} kg";
        }

        /// <summary>
        /// Same flow as LoadDayData for the month list, with a Day axis title and EnergyMax rounded
        /// up.
        /// </summary>
        public async Task LoadMonthData()
        {
            try
            {
                IsError = false;
                ErrorMessage = String.Empty;

                if (SollaVioMonthLogs == null)
                {
                    IsLoading = true;
                    SollaVioMonthLogs = await new ApiServices().GetSollaVioMonthUsageStatisticsAsync(_deviceId, Settings.AccessToken);
                }

                if (SollaVioMonthLogs != null && SollaVioMonthLogs.Any())
                {
                    if (_currentMonthIndex < 0)
                    {
                        _currentMonthIndex = SollaVioMonthLogs.Count - 1;
                    }

                    UpdateMonthChartData();

                    XAxisTitle = ResourceHelper.GetText("Day");
                    StatsRange = StatsRangeEnum.Month;

                    NotifyPropertyChanged(nameof(IsLeftEnabled));
                    NotifyPropertyChanged(nameof(IsRightEnabled));

                    // Ceiling lifts a fractional maximum to the next whole number, e.g. 7.2
                    // becomes 8, so the axis ends on an integer.
                    EnergyMax = Decimal.Ceiling(SollaVioMonthLogs.Max(log => log.MaxEnergy));
                }

                IsLoading = false;
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ApiServices.ParseException(ex);
            }

            IsLoading = false;
        }

        private void UpdateMonthChartData()
        {
            SollaVioLog log = CurrentMonthIndex >= 0 && CurrentMonthIndex < SollaVioMonthLogs.Count
                ? SollaVioMonthLogs[CurrentMonthIndex]
                : SollaVioMonthLogs.Last();

            ChartData = new ObservableCollection<UsageChartDataPointSollaVio>(log.GetChartDataPoints(SollaVioLog.TypeEnum.Month));
            // The current culture's abbreviated month name followed by the four-digit year.
            ChartTitle = log.date.ToString("MMM yyyy");
            FuelLabel = $"{ResourceHelper.GetText("Pellets")} {log.KGs.Sum().ToString("N1")} kg";
        }

        #region Commands

        /// <summary>
        /// Diagram left arrow click
        /// </summary>
        public ICommand PreviousLogCommand => new Command(async sender =>
        {
            // Each read of the property creates a new Command; the decrement passes through the
            // index setter, which ignores -1 at the first entry.
            switch (StatsRange)
            {
                case StatsRangeEnum.Day:
                    CurrentDayIndex--;
                    break;
                case StatsRangeEnum.Month:
                    CurrentMonthIndex--;
                    break;
            }
        });

        /// <summary>
        /// Diagram right arrow click
        /// </summary>
        public ICommand NextLogCommand => new Command(async sender =>
        {
            // At the newest entry the increment yields Count, which the setter rejects.
            switch (StatsRange)
            {
                case StatsRangeEnum.Day:
                    CurrentDayIndex++;
                    break;
                case StatsRangeEnum.Month:
                    CurrentMonthIndex++;
                    break;
            }
        });

        #endregion

        #region Property Changed Notification

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// CallerMemberName supplies the calling property's name; other properties are passed
        /// explicitly with nameof.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
