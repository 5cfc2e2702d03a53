/*
 * Loads the weekly programs of one device and exposes them, with loading and error state, to a
 * bound view. The constructor starts LoadData without awaiting it, so it returns while the request
 * is in flight and IsLoading is already true. LoadData clears the error, fetches the list with the
 * stored access token, sorts each program's slots and publishes a new collection. On any exception
 * it sets IsError and a message parsed from the exception instead. IsLoading ends false in both
 * outcomes.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using alraBex.Services;
using alraBex.Helpers;

namespace alraBex.ViewModels
{
    public class WeeklyProgramListViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private bool _isError;
        private string _errorMessage;
        private ObservableCollection<WeeklyProgram> _weeklyProgramList;
        private string _deviceId;

        public ObservableCollection<WeeklyProgram> WeeklyProgramList
        {
            get
            {
                return _weeklyProgramList;
            }
            set
            {
                _weeklyProgramList = value;
                NotifyPropertyChanged(nameof(WeeklyProgramList));
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                NotifyPropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsError
        {
            get
            {
                return _isError;
            }
            set
            {
                _isError = value;
                NotifyPropertyChanged(nameof(IsError));
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                NotifyPropertyChanged(nameof(ErrorMessage));
            }
        }

        public WeeklyProgramListViewModel(string deviceId)
        {
            _deviceId = deviceId;
            // No handler can be attached yet, so this notification reaches nobody; a view picks up
            // the value when it binds.
            IsLoading = true;
            LoadData();
        }

        /// <summary>
        /// Being public, this can be called again to retry. It clears the error first, but does not
        /// set IsLoading back to true.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                IsError = false;
                ErrorMessage = string.Empty;

                // A new ApiServices is created for each call, and the access token is read from
                // Settings at call time.
                IList<WeeklyProgram> programList = await new ApiServices().GetWeeklyProgramListAsync(_deviceId, Settings.AccessToken);
                foreach (WeeklyProgram item in programList)
                {
                    // Slots are sorted into time order with unused midnight slots last, as the
                    // WeeklyProgram slot properties expect.
                    item.SortValues();
                }
                // The whole collection is replaced and announced through WeeklyProgramList. On
                // failure this line is skipped and the previous list stays in place.
                WeeklyProgramList = new ObservableCollection<WeeklyProgram>(programList);
                IsLoading = false;
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ApiServices.ParseException(ex);
            }

            // Runs after both paths, so a failed request also ends the loading state. On success
            // it repeats the earlier assignment and raises a second notification.
            IsLoading = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
