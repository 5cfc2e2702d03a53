/*
 * Loads a device's service parameters, event records and info details from the API and exposes
 * them to bound pages, along with loading, error and reconnect flags. LoadServiceParametersData
 * and LoadRecordsData first clear the error state. Every loader fetches through a new ApiServices
 * using Settings.AccessToken and then assigns a list property. The setters for the parameter and
 * info-detail lists rebuild their grouped collection and reapply which groups are expanded, using
 * a BitVector32 that the caller passed in. Those two loads then wait briefly and run the
 * completion action given to the constructor. Any exception becomes IsError plus a parsed
 * ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IdentityModel.Client;
using Newtonsoft.Json;
using alraBex.Helpers;
using alraBex.Services;
using Xamarin.Forms;

namespace alraBex.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged with literal property names, so a renamed property must also be
    /// renamed in every matching notify call.
    /// </summary>
    public class ServicePageViewModel : INotifyPropertyChanged
    {
        bool _isLoading;
        bool _isError;
        bool _displayActions;
      
        public bool IsLoading { get { return _isLoading; } set { _isLoading = value; NotifyPropertyChanged("IsLoading"); } }
        /// <summary>
        /// IsSuccess is computed from the error flag and has no setter of its own, so it has to be
        /// raised here as well.
        /// </summary>
        public bool IsError { get { return _isError; } set { _isError = value; NotifyPropertyChanged("IsError"); NotifyPropertyChanged("IsSuccess");  } }
        public bool IsSuccess { get { return !IsError; } }
        public bool DisplayActions { get { return _displayActions; } set { _displayActions = value; NotifyPropertyChanged("DisplayActions"); } }

        /// <summary>
        /// Optional callback, null when the constructor gets none; it runs only after a successful
        /// parameter or info-detail load.
        /// </summary>
        private Action _loadCompleteAction = null;
        string _errorMessage;
        public string ErrorMessage { get { return _errorMessage; } set { _errorMessage = value; NotifyPropertyChanged("ErrorMessage"); } }
        /// <summary>
        /// Write-only: while reconnecting, IsError, IsSuccess and IsReconnecting are raised after a
        /// 2000 ms delay so brief reconnects do not flash the error view; clearing raises them with
        /// no delay.
        /// </summary>
        public bool IsReconnecting { set { int delay = value ? 2000 : 0; ErrorMessage = value ? ResourceHelper.GetText("Connecting...") : ""; _isError = value; NotifyPropertyChangedDelayed("IsReconnecting", delay); NotifyPropertyChangedDelayed("IsError", delay); NotifyPropertyChangedDelayed("IsSuccess", delay); } }
        string _deviceId;      

        IList<SollaVioRecord> _sollaVioRecordList;

        ObservableCollection<ServiceParameter> _serviceParameterList;
        IList<ServiceParameterEnum> _serviceParameterEnumList;

        IList<InfoDetailViewModel> _infoDetailViewModelList;

        public IList<SollaVioRecord> SollaVioRecordList { get { return _sollaVioRecordList; } set { _sollaVioRecordList = value; NotifyPropertyChanged("SollaVioRecordList"); } }

        /// <summary>
        /// Bit i set means group i starts expanded. It is stored before the list is assigned
        /// because the list setter reads it.
        /// </summary>
        BitVector32 _expandedServiceParameterGroupsVector;
        /// <summary>
        /// Regrouping happens on every assignment, so replacing the list resets each group's
        /// IsExpand from the stored vector rather than from the previous groups.
        /// </summary>
        public ObservableCollection<ServiceParameter> ServiceParameterList { get { return _serviceParameterList; } set { _serviceParameterList = value; _serviceParametersGrouped = GroupingHelper.GetServiceParameterGrouping(value); SetExpandedState(_serviceParametersGrouped, _expandedServiceParameterGroupsVector); NotifyPropertyChanged("ServiceParameterList"); NotifyPropertyChanged("ServiceParametersGrouped"); } }
        public IList<ServiceParameterEnum> ServiceParameterEnumList { get { return _serviceParameterEnumList; } set { _serviceParameterEnumList = value; NotifyPropertyChanged("ServiceParameterEnumList"); } }


        public ObservableCollection<Grouping<string, ServiceParameter>> _serviceParametersGrouped = null;
        /// <summary>
        /// Before any load this returns a fresh empty collection, so bindings never receive null.
        /// </summary>
        public ObservableCollection<Grouping<string, ServiceParameter>> ServiceParametersGrouped { get { return _serviceParametersGrouped ?? new ObservableCollection<Grouping<string, ServiceParameter>>(); } }

        BitVector32 _expandedInfoDetailsGroupsVector;
        public IList<InfoDetailViewModel> InfoDetailViewModelList { get { return _infoDetailViewModelList; } set { _infoDetailViewModelList = value; _infoDetailsGrouped = GroupingHelper.GetInfoDetailGrouping(value); SetExpandedState(_infoDetailsGrouped, _expandedInfoDetailsGroupsVector); NotifyPropertyChanged("InfoDetailViewModelList"); NotifyPropertyChanged("InfoDetailsGrouped"); } }
        public ObservableCollection<Grouping<string, InfoDetailViewModel>> _infoDetailsGrouped = null;
        public ObservableCollection<Grouping<string, InfoDetailViewModel>> InfoDetailsGrouped { get { return _infoDetailsGrouped ?? new ObservableCollection<Grouping<string, InfoDetailViewModel>>(); } }


        /// <summary>
        /// IsLoading starts true so the page shows its loading state until one of the loaders
        /// finishes.
        /// </summary>
        public ServicePageViewModel(string deviceId, Action action = null)
        {
            _deviceId = deviceId;
            _loadCompleteAction = action;
            IsLoading = true;
        }

        /// <summary>
        /// When loadSavedParams is true, paramCollectionName selects a saved parameter set;
        /// otherwise the device's current parameters are fetched and the name is not used.
        /// </summary>
        public async Task LoadServiceParametersData(BitVector32 expandedGroupsVector, bool loadSavedParams, string paramCollectionName)
        {
            try
            {
                IsError = false;
                ErrorMessage = string.Empty;
                DisplayActions = false;

                // Must precede the ServiceParameterList assignment below, whose setter applies
                // this vector to the new groups.
                _expandedServiceParameterGroupsVector = expandedGroupsVector;

                // The option list is fetched first because every parameter's ParameterEnums is
                // filtered from it below.
                ServiceParameterEnumList = await new ApiServices().GetServiceParameterEnumListAsync(Settings.AccessToken);

                IList<ServiceParameter> paramList;

                if (true == loadSavedParams)
                {
                    paramList = await new ApiServices().GetSavedServiceParameterListAsync(_deviceId, paramCollectionName, Settings.AccessToken);
                }
                else
                {
                    paramList = await new ApiServices().GetServiceParameterListAsync(_deviceId, Settings.AccessToken);
                }

                // A null list yields an empty collection and returns early, so the completion
                // action does not run in this case.
                if (paramList == null)
                {
                    ServiceParameterList = new ObservableCollection<ServiceParameter>();
                    IsLoading = false;
                    return;
                }
                else
                {
                    foreach (var item in paramList)
                    {
                        // Each parameter gets only the options whose confIdx equals its own; a
                        // parameter with no match gets an empty collection.
                        item.ParameterEnums = new ObservableCollection<ServiceParameterEnum>(ServiceParameterEnumList.Where(p => p.confIdx == item.confIdx).ToList());
                    }
                }

                ServiceParameterList = new ObservableCollection<ServiceParameter>(paramList);

                IsLoading = false;

                await Task.Delay(300); // SfListViews need some time for rendering so using some delay here
                if (_loadCompleteAction != null)
                {
                    _loadCompleteAction();
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ApiServices.ParseException(ex);
                // Only a failure whose message is exactly "Forbidden" shows the page actions.
                if (ex.Message == "Forbidden")
                {
                    DisplayActions = true;
                }
            }
            // Runs after both success and a caught failure, so the loading indicator is always
            // cleared.
            IsLoading = false;
        }
 

        public async Task LoadRecordsData()
        {
            try
            {
                IsError = false;
                ErrorMessage = string.Empty;

                SollaVioRecordList = await new ApiServices().GetServiceSollaVioRecordListAsync(_deviceId, Settings.AccessToken);
                // The setter fires twice, first with the raw list and then with the list sorted
                // newest first. A null API result makes OrderByDescending throw, which is reported
                // through the catch.
                SollaVioRecordList = SollaVioRecordList.OrderByDescending(d => d.TimeStamp).ToList();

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
        /// The expanded-group vector is stored before the list is assigned, for the same reason as
        /// in the parameter load.
        /// </summary>
        public async Task LoadInfoDetails(BitVector32 expandedGroupsVector)
        {
            try {
                _expandedInfoDetailsGroupsVector = expandedGroupsVector;
                InfoDetailViewModelList = await new ApiServices().GetInfoDetailListAsync(_deviceId, Settings.AccessToken);
                IsLoading = false;

                await Task.Delay(200); // SfListViews need some time for rendering so using some delay here
                if (null != _loadCompleteAction) {
                    _loadCompleteAction();
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ApiServices.ParseException(ex);
            }
        }     


        /// <summary>
        /// Group i takes bit i of the vector, starting at the lowest bit. For example, a vector
        /// value of 5 (binary 101) expands groups 0 and 2 and collapses group 1.
        /// </summary>
        static void SetExpandedState<T>(ObservableCollection<Grouping<string, T>> grouping, BitVector32 expandedGroupsVector)
        {
            // CreateMask throws once it is asked for a mask beyond the top bit, which would happen
            // after a 32nd group. Larger groupings therefore keep whatever IsExpand the grouping
            // helper gave them.
            if (grouping.Count > 31) return;

            int mask = BitVector32.CreateMask();
            foreach (var item in grouping)
            {
                item.IsExpand = expandedGroupsVector[mask];
                mask = BitVector32.CreateMask(mask);
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // invoke cannot leave a null delegate.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// async void, so callers cannot await it and the event fires after the delay on the
        /// awaited continuation. A delay of 0 completes at once, so the event is raised
        /// immediately.
        /// </summary>
        async void NotifyPropertyChangedDelayed([CallerMemberName] string propertyName = "", int delay = 2000)
        {
            await Task.Delay(delay);
            var changed = PropertyChanged;
            if (null != changed)
                changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
