/*
 * Drives a usage chart that pages through day, month and year logs for one device. Each set of
 * logs is fetched once through ApiServices and kept for later switches between ranges. A Load
 * method fetches its list while it is still null, points its index at the last entry, fills the
 * chart through the matching Update method and records the active range in StatsRange. The arrow
 * commands then move the active range's index; its setter checks bounds, rebuilds ChartData, the
 * title and the PV/AC labels, and raises the arrow notifications. StatsRange raises no change
 * event, so each Load method and index setter raises IsLeftEnabled and IsRightEnabled itself.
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
    public class UsageStatisticsViewModel : INotifyPropertyChanged
    {
        #region Bindings

        bool _isLoading;
        bool _isError;
        string _errorMessage;
        string _deviceId;
        string _xaxistitle;
        string _chartTitle;
        string _pvLabel;
        string _acLabel;
        /// <summary>
        /// Starts true to match the default Day range; LoadMonthData and LoadYearData turn it off
        /// and LoadDayData turns it back on.
        /// </summary>
        bool _isTempAxisVisible = true;
        /// <summary>
        /// Upper bound for the energy axis, taken across every log of the active range rather than
        /// only the shown one, so the scale stays fixed while paging.
        /// </summary>
        decimal _energyMax;
        /// <summary>
        /// Cached per range; null means not fetched yet (or the last fetch returned null), and only
        /// that state makes a Load method call the API.
        /// </summary>
        IList<VolticLog> _dayLogs;
        IList<VolticLog> _monthLogs;
        IList<VolticLog> _yearLogs;
        
        public ObservableCollection<UsageChartDataPoint> _chartData { get; set; }
        /// <summary>
        /// Each page change assigns a whole new collection instead of editing this one, so bindings
        /// react through the property change.
        /// </summary>
        public ObservableCollection<UsageChartDataPoint> ChartData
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

        public String PVLabel
        {
            get => _pvLabel;
            set
            {
                _pvLabel = value;
                NotifyPropertyChanged();
            }
        }

        public String ACLabel
        {
            get => _acLabel;
            set
            {
                _acLabel = value;
                NotifyPropertyChanged();
            }
        }

        public Boolean IsTempAxisVisible
        {
            get => _isTempAxisVisible;
            set
            {
                _isTempAxisVisible = value;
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
        /// Raises no PropertyChanged; the arrow properties and commands read it to pick which list
        /// and index to use, so whoever changes it must also raise the arrow notifications.
        /// </summary>
        public StatsRangeEnum StatsRange { get; set; } = StatsRangeEnum.Day;

        public Boolean IsLeftEnabled
        {
            get
            {

                // True only with at least two logs and the index not on the first entry, e.g.
                // Count 5 with index 0 gives false, index 3 gives true.
                switch (StatsRange)
                {
                    case StatsRangeEnum.Day:
                        return VolticDayLogs != null && VolticDayLogs.Count > 1 && CurrentDayIndex != 0;
                    case StatsRangeEnum.Month:
                        return VolticMonthLogs != null && VolticMonthLogs.Count > 1 && CurrentMonthIndex != 0;
                    case StatsRangeEnum.Year:
                        return VolticYearLogs != null && VolticYearLogs.Count > 1 && CurrentYearIndex != 0;
                    default:
                        return false;
                }
            }
        }

        public Boolean IsRightEnabled
        {
            get
            {

                // True while a newer entry exists: with Count 5, indexes 0 to 3 give true and
                // index 4, the newest entry that a Load selects, gives false, so right starts
                // disabled after a load.
                switch (StatsRange)
                {
                    case StatsRangeEnum.Day:
                        return VolticDayLogs != null && VolticDayLogs.Count > 1 && CurrentDayIndex >= 0 && CurrentDayIndex < VolticDayLogs.Count - 1;
                    case StatsRangeEnum.Month:
                        return VolticMonthLogs != null && VolticMonthLogs.Count > 1 && CurrentMonthIndex >= 0 && CurrentMonthIndex < VolticMonthLogs.Count - 1;
                    case StatsRangeEnum.Year:
                        return VolticYearLogs != null && VolticYearLogs.Count > 1 && CurrentYearIndex >= 0 && CurrentYearIndex < VolticYearLogs.Count - 1;
                    default:
                        return false;
                }
            }
        }

        public IList<VolticLog> VolticDayLogs
        {
            get => _dayLogs;
            set {
                _dayLogs = value;
                NotifyPropertyChanged();
            }
        }

        public IList<VolticLog> VolticMonthLogs
        {
            get => _monthLogs;
            set {
                _monthLogs = value;
                NotifyPropertyChanged();
            }
        }

        public IList<VolticLog> VolticYearLogs
        {
            get => _yearLogs;
            set {
                _yearLogs = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// -1 means no day is selected yet; LoadDayData replaces it with the last index.
        /// </summary>
        int _currentDayIndex = -1;
        public int CurrentDayIndex
        {
            get => _currentDayIndex;
            set
            {
                // Out-of-range values, such as -1 from a decrement at index 0 or Count from an
                // increment at the end, return silently without rebuilding or notifying; this is
                // how the arrow commands stop at both ends.
                if (VolticDayLogs == null || value >= VolticDayLogs.Count || value < 0)
                    return;
                
                _currentDayIndex = value;
                // The chart is rebuilt before the notifications, so listeners reacting to the
                // index change already find the new ChartData and title.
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
                if (VolticMonthLogs == null || value >= VolticMonthLogs.Count || value < 0)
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
        public int CurrentYearIndex
        {
            get => _currentYearIndex;
            set
            {
                // Same bounds rule and update order as CurrentDayIndex, applied to the year list.
                if (VolticYearLogs == null || value >= VolticYearLogs.Count || value < 0)
                    return;

                _currentYearIndex = value;
                UpdateYearChartData();
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(IsLeftEnabled));
                NotifyPropertyChanged(nameof(IsRightEnabled));
                NotifyPropertyChanged(nameof(ChartTitle));
            }
        }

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
        public UsageStatisticsViewModel(string deviceId)
        {
            // IsLoading starts true so the view shows loading until a Load method finishes; the
            // arrow notifications here report false because no list is loaded yet.
            _deviceId = deviceId;
            IsLoading = true;
            NotifyPropertyChanged(nameof(IsLeftEnabled));
            NotifyPropertyChanged(nameof(IsRightEnabled));
        }

        /// <summary>
        /// Shows the day range: fetches the day logs when none are cached, selects the newest day
        /// on first load, then sets chart, axis title, range and EnergyMax. An empty result changes
        /// nothing but IsLoading; an exception sets IsError and the parsed ErrorMessage instead.
        /// </summary>
        public async Task LoadDayData()
        {
            try
            {
                IsError = false;
                ErrorMessage = String.Empty;

                // A non-null list, even an empty one, is reused, so switching back to Day sends no
                // request; a null result leads to a new fetch on the next call.
                if (VolticDayLogs == null)
                {
                    IsLoading = true;
                    VolticDayLogs = await new ApiServices().GetVolticDayUsageStatisticsAsync(_deviceId, Settings.AccessToken);
                }

                if (VolticDayLogs != null && VolticDayLogs.Any())
                {
                    // Writing the backing field skips the setter, which would otherwise rebuild
                    // the chart and notify before the single UpdateDayChartData call below; an
                    // index left from earlier paging is kept.
                    if (_currentDayIndex < 0)
                    {
                        _currentDayIndex = VolticDayLogs.Count - 1;
                    }

                    UpdateDayChartData();

                    XAxisTitle = ResourceHelper.GetText("Hour");
                    IsTempAxisVisible = true;
                    // Must be set before the two notifications below, because the arrow getters
                    // read it to choose the day list.
                    StatsRange = StatsRangeEnum.Day;

                    NotifyPropertyChanged(nameof(IsLeftEnabled));
                    NotifyPropertyChanged(nameof(IsRightEnabled));

                    // The day maximum is used unrounded, unlike Month and Year; the Any() check
                    // above matters because Max on an empty list throws.
                    EnergyMax = VolticDayLogs.Max(log => log.MaxEnergy);
                }

                IsLoading = false;
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ApiServices.ParseException(ex);
            }

            // Runs after both the success path and the catch, so the loading indicator is cleared
            // even when the fetch fails.
            IsLoading = false;
        }

        /// <summary>
        /// Uses the log at CurrentDayIndex, or the last log if the index is out of range; it is
        /// reached only with a non-empty list, where Last() cannot throw. The labels sum all PV and
        /// AC values of that log, e.g. PVs 1.5 and 2 give "PV 3.5 kWh" in the current culture's
        /// number format.
        /// </summary>
        private void UpdateDayChartData()
        {
            VolticLog log = CurrentDayIndex >= 0 && CurrentDayIndex < VolticDayLogs.Count 
                ? VolticDayLogs[CurrentDayIndex]
                : VolticDayLogs.Last();

            ChartData = new ObservableCollection<UsageChartDataPoint>(log.GetChartDataPoints(VolticLog.TypeEnum.Day));
            // Two-digit day, month and year separated by dots.
            ChartTitle = log.date.ToString("dd.MM.yy");
            PVLabel = $"PV {log.PVs.Sum()} kWh";
            ACLabel = $"AC {log.ACs.Sum()} kWh";
        }

        /// <summary>
        /// Same flow as LoadDayData for the month list, with a Day axis title, the temperature axis
        /// hidden and EnergyMax rounded up.
        /// </summary>
        public async Task LoadMonthData()
        {
            try
            {
                IsError = false;
                ErrorMessage = String.Empty;

                if (VolticMonthLogs == null)
                {
                    IsLoading = true;
                    VolticMonthLogs = await new ApiServices().GetVolticMonthUsageStatisticsAsync(_deviceId, Settings.AccessToken);
                }

                if (VolticMonthLogs != null && VolticMonthLogs.Any())
                {
                    if (_currentMonthIndex < 0)
                    {
                        _currentMonthIndex = VolticMonthLogs.Count - 1;
                    }
                    
                    UpdateMonthChartData();

                    XAxisTitle = ResourceHelper.GetText("Day");
                    IsTempAxisVisible = false;
                    StatsRange = StatsRangeEnum.Month;

                    NotifyPropertyChanged(nameof(IsLeftEnabled));
                    NotifyPropertyChanged(nameof(IsRightEnabled));

                    // Ceiling rounds the maximum up to a whole number, e.g. 12.3 becomes 13 while
                    // 12.0 stays 12, so the axis ends on an integer.
                    EnergyMax = Decimal.Ceiling(VolticMonthLogs.Max(log => log.MaxEnergy));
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
            VolticLog log = CurrentMonthIndex >= 0 && CurrentMonthIndex < VolticMonthLogs.Count
                ? VolticMonthLogs[CurrentMonthIndex]
                : VolticMonthLogs.Last();

            ChartData = new ObservableCollection<UsageChartDataPoint>(log.GetChartDataPoints(VolticLog.TypeEnum.Month));
            // MMM gives the current culture's abbreviated month name, followed by the four-digit
            // year.
            ChartTitle = log.date.ToString("MMM yyyy");
            PVLabel = $"PV {log.PVs.Sum()} kWh";
            ACLabel = $"AC {log.ACs.Sum()} kWh";
        }

        /// <summary>
        /// Same flow as LoadDayData for the year list, with a Month axis title, the temperature
        /// axis hidden and EnergyMax rounded up.
        /// </summary>
        public async Task LoadYearData()
        {
            try
            {
                IsError = false;
                ErrorMessage = String.Empty;

                if (VolticYearLogs == null)
                {
                    IsLoading = true;
                    VolticYearLogs = await new ApiServices().GetVolticYearUsageStatisticsAsync(_deviceId, Settings.AccessToken);
                }

                if (VolticYearLogs != null && VolticYearLogs.Any())
                {
                    if (_currentYearIndex < 0)
                    {
                        _currentYearIndex = VolticYearLogs.Count - 1;
                    }
                    
                    UpdateYearChartData();

                    XAxisTitle = ResourceHelper.GetText("Month");
                    IsTempAxisVisible = false;
                    StatsRange = StatsRangeEnum.Year;

                    NotifyPropertyChanged(nameof(IsLeftEnabled));
                    NotifyPropertyChanged(nameof(IsRightEnabled));

                    EnergyMax = Decimal.Ceiling(VolticYearLogs.Max(log => log.MaxEnergy));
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

        private void UpdateYearChartData()
        {
            VolticLog log = CurrentYearIndex >= 0 && CurrentYearIndex < VolticYearLogs.Count
                ? VolticYearLogs[CurrentYearIndex]
                : VolticYearLogs.Last();

            ChartData = new ObservableCollection<UsageChartDataPoint>(log.GetChartDataPoints(VolticLog.TypeEnum.Year));
            // The year view is titled with just the four-digit year of the log's date.
            ChartTitle = log.date.ToString("yyyy");
            PVLabel = $"PV {log.PVs.Sum()} kWh";
            ACLabel = $"AC {log.ACs.Sum()} kWh";
        }

        #region Commands

        /// <summary>
        /// Diagram left arrow click
        /// </summary>
        public ICommand PreviousLogCommand => new Command(async sender =>
        {
            // The property builds a new Command on every read. The decrement goes through the
            // active index setter, so at the first entry the -1 is rejected and nothing changes.
            switch (StatsRange)
            {
                case StatsRangeEnum.Day:
                    CurrentDayIndex--;
                    break;
                case StatsRangeEnum.Month:
                    CurrentMonthIndex--;
                    break;
                case StatsRangeEnum.Year:
                    CurrentYearIndex--;
                    break;
            }
        });

        /// <summary>
        /// Diagram right arrow click
        /// </summary>
        public ICommand NextLogCommand => new Command(async sender =>
        {
            // At the newest entry the increment yields Count, which the setter rejects, leaving
            // the chart as is.
            switch (StatsRange)
            {
                case StatsRangeEnum.Day:
                    CurrentDayIndex++;
                    break;
                case StatsRangeEnum.Month:
                    CurrentMonthIndex++;
                    break;
                case StatsRangeEnum.Year:
                    CurrentYearIndex++;
                    break;
            }
        });

        #endregion
        
        #region Property Changed Notification

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters pass no argument;
        /// dependent properties are named explicitly with nameof.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
