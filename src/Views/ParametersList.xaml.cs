using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.SfPicker.XForms;
using alraBex.Helpers;
using alraBex.Services;
using alraBex.ViewModels;
using System.Collections.Specialized;

namespace alraBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParametersList : ContentPage
    {
        private string _deviceId;
        private BitVector32 _expandedGroupsVector;
        private string _parameterCollectionName;
        private bool _useSavedParams;
        private bool _isVoltic;

        private static event Action sRefreshOnAppearingChanged;
        private static bool _sRefreshOnAppearing = false;

        public static bool sRefreshOnAppearing
        {
            get { return _sRefreshOnAppearing; }
            set
            {
                _sRefreshOnAppearing = value;
                sRefreshOnAppearingChanged?.Invoke();
            }
        }

        bool _loaded = false;

        public ParametersList()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            if (pickerCtl.IsOpen)
            {
                pickerCtl.IsOpen = false;
                return true; //true to disable back button    false to enable back button
            }
            return false;
        }

        public ParametersList(string deviceId, bool useSavedParams=false, string parameterCollectionName="", bool isVoltic = false)
            :this()
        {
            listViewParameters.RefreshCommand = new Command(async () =>
            {
                await PullToRefresh_Refreshing();
                listViewParameters.IsRefreshing = false;
            });

            _deviceId = deviceId;
            _expandedGroupsVector = new BitVector32(Settings.ParameterGroups);
            _isVoltic = isVoltic;

            if (isVoltic)
            {
                Title = ResourceHelper.GetText("Settings");
            }

            if(useSavedParams)
            {
                _useSavedParams = useSavedParams;
                stackSaveOption.IsVisible = true;
                _parameterCollectionName = parameterCollectionName;
                tbxParametersName.Text = parameterCollectionName;
                Title = ResourceHelper.GetText("Edit") + " " + parameterCollectionName;
            }
        }

        void listView_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            var parameter = e.Item as ServiceParameter;
            switch(parameter.type)
            {
                case ServiceParameter.TypeEnum.enumeration:
                    if (parameter.ParameterEnums == null)
                    {
                        var model = (ServicePageViewModel)BindingContext;
                        parameter.ParameterEnums = new ObservableCollection<ServiceParameterEnum>(model.ServiceParameterEnumList.Where(p => p.confIdx == parameter.confIdx).ToList());
                    }
                    pickerCtl.BindingContext = parameter;
                    pickerCtl.SelectedItem = parameter.SelectedParameterEnum;
                    pickerCtl.IsOpen = true;
                    break;
                case ServiceParameter.TypeEnum.enable:
                    //note: parameter.SelectedParameterEnum searched enum using parameter value
                    //      after deserialize enum value will not be defined
                    //      so if enum has no items we must initialize it
                    if (parameter.ParameterEnums.Count == 0)
                    {
                        var parameterEnum1 = new ServiceParameterEnum { value = 0, label = "Off", confIdx = parameter.confIdx, fwVersion = parameter.fwVersion };
                        var parameterEnum2 = new ServiceParameterEnum { value = 1, label = "On", confIdx = parameter.confIdx, fwVersion = parameter.fwVersion };
                        var parameterEnumList = new ObservableCollection<ServiceParameterEnum>();
                        parameterEnumList.Add(parameterEnum1);
                        parameterEnumList.Add(parameterEnum2);
                        parameter.ParameterEnums = parameterEnumList;
                    }
                    pickerCtl.BindingContext = parameter;
                    pickerCtl.SelectedItem = parameter.ParameterEnums.Where(p => p.value == (int)parameter.AdjustedNumericValue).FirstOrDefault();
                    pickerCtl.IsOpen = true;
                    break;
                case ServiceParameter.TypeEnum.usage:
                case ServiceParameter.TypeEnum.category:
                    //do not edit
                    break;
                default:
                    //note: parameter.SelectedParameterEnum is used to find parameter value
                    //      parameter.SelectedParameterEnum Find object by value
                    //      after deserialization enum value will not be defined
                    //      so if enum has no items we must initialize it
                    if (parameter.ParameterEnums.Count == 0)
                    {
                        int minVal = parameter.minLimit.HasValue ? parameter.minLimit.Value : 0;
                        int maxVal = parameter.maxLimit.HasValue ? parameter.maxLimit.Value : 0;
                        var parameterEnumList = new ObservableCollection<ServiceParameterEnum>();
                        for (int val=minVal; val<=maxVal; val++)
                        {
                            var parameterEnum = new ServiceParameterEnum { value = val, label = parameter.DisplayValueForSuffix(val), confIdx = parameter.confIdx, fwVersion = parameter.fwVersion };
                            parameterEnumList.Add(parameterEnum);
                        }
                        parameter.ParameterEnums = parameterEnumList;
                    }
                    pickerCtl.BindingContext = parameter;
                    pickerCtl.SelectedItem = parameter.ParameterEnums.Where(p => p.value == parameter.Value).FirstOrDefault();
                    pickerCtl.IsOpen = true;
                    break;
            }
            
        }

        private async Task PullToRefresh_Refreshing()
        {
            SaveExpandedState();

            var model = BindingContext as ServicePageViewModel;

            await model.LoadServiceParametersData(_expandedGroupsVector, _useSavedParams, _parameterCollectionName);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_useSavedParams)
            {
                var configItem = ToolbarItems.Where(p => p.Text == ResourceHelper.GetText("Configurations")).FirstOrDefault();
                if (configItem != null) ToolbarItems.Remove(configItem);
            }
            else
            {
                var doneItem = ToolbarItems.Where(p => p.Text == ResourceHelper.GetText("Save")).FirstOrDefault();
                if (doneItem != null) ToolbarItems.Remove(doneItem);
            }


            if (_isVoltic)
            {
                var configItem = ToolbarItems.Where(p => p.Text == ResourceHelper.GetText("Configurations")).FirstOrDefault();
                if (configItem != null) ToolbarItems.Remove(configItem);
            }
            else
            {
                var updateItem = ToolbarItems.Where(p => p.Text == ResourceHelper.GetText("Update")).FirstOrDefault();
                if (updateItem != null) ToolbarItems.Remove(updateItem);
            }

            if (!_loaded || sRefreshOnAppearing)
            {
                ServicePageViewModel model = new ServicePageViewModel(this._deviceId);
                model.IsLoading = true;

                model.LoadServiceParametersData(_expandedGroupsVector, _useSavedParams, _parameterCollectionName);

                BindingContext = model;
                _loaded = true;
                sRefreshOnAppearing = false;
            }

            sRefreshOnAppearingChanged += ParametersList_sRefreshOnAppearingChanged;
        }

        private async void ParametersList_sRefreshOnAppearingChanged()
        {
            await PullToRefresh_Refreshing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SaveExpandedState();

            sRefreshOnAppearingChanged -= ParametersList_sRefreshOnAppearingChanged;
        }

        void SaveExpandedState()
        {
            var model = BindingContext as ServicePageViewModel;
            int bitMask = 1;
            foreach (var grp in model.ServiceParametersGrouped)
            {
                _expandedGroupsVector[bitMask] = grp.IsExpand;
                bitMask = BitVector32.CreateMask(bitMask);
            }
            Settings.ParameterGroups = _expandedGroupsVector.Data;
        }

        void PickerCtl_CancelButtonClicked(System.Object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            pickerCtl.IsOpen = false;
        }

        async void PickerCtl_OkButtonClicked(System.Object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            if ((e != null && e.OldValue != e.NewValue && e.NewValue as ServiceParameterEnum != null))
            {
                var parameter = (sender as Syncfusion.SfPicker.XForms.SfPicker).BindingContext as ServiceParameter;
                int oldValue = parameter.Value;
                parameter.Value = (e.NewValue as ServiceParameterEnum).value;

                //if parameter list is not saved - send parameter to device
                if (_useSavedParams == false)
                {
                    try
                    {
                        busyIndicator.IsVisible = true;
                        busyIndicator.IsBusy = true;
                        bool res = await new ApiServices().SetParameterAsync(_deviceId, parameter, Settings.AccessToken);
                        busyIndicator.IsVisible = false;
                        busyIndicator.IsBusy = false;
                        if (res == false)
                        {
                            parameter.Value = oldValue;
                        }
                    }
                    catch (Exception)
                    {
                        busyIndicator.IsVisible = false;
                        busyIndicator.IsBusy = false;
                        parameter.Value = oldValue;
                    }
                }
            }
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            var paramsGroup = (sender as BindableObject).BindingContext as Grouping<string, ServiceParameter>;
            if (paramsGroup == null) return;

            paramsGroup.IsExpand = !paramsGroup.IsExpand;
        }

        void FirmwareMenuItem_Activated(System.Object sender, System.EventArgs e)
        {
            FirmwarePage page = new FirmwarePage(_deviceId);
            Navigation.PushAsync(page);
        }

        void ConfigMenuItem_Activated(System.Object sender, System.EventArgs e)
        {
            ServicePageViewModel model = BindingContext as ServicePageViewModel;
            if (model.IsError == true || model.IsLoading == true) return;

            ConfigurationPage configPage = new ConfigurationPage(_deviceId);
            Navigation.PushAsync(configPage);
        }

        async void doneMenuItem_Activated(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(tbxParametersName.Text))
                {
                    var model = BindingContext as ServicePageViewModel;
                    ObservableCollection<ServiceParameter> currentParamValues = model.ServiceParameterList;

                    List<Tuple<int, int>> values = new List<Tuple<int, int>>();
                    foreach (ServiceParameter currentParam in currentParamValues)
                    {
                        values.Add(new Tuple<int, int>(currentParam.Value, currentParam.confIdx));
                    }
                    var parameters = new ParametersToSave
                    {
                        ParamValues = values,
                        createNew = false,
                        deviceId = _deviceId,
                        parameterCollectionName = _parameterCollectionName,
                        parameterCollectionNameModified = tbxParametersName.Text,
                        culture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToUpper()
                    };
                    var res = await new ApiServices().SaveServiceParameterCollectionAsync(parameters, Settings.AccessToken);

                    bool result = Convert.ToBoolean(res["success"]);
                    if (result == false)
                    {
                        string ErrorMsg = string.Empty;

                        if (res.ContainsKey("errorMsg"))
                        {
                            ErrorMsg = ResourceHelper.GetText(res["errorMsg"].ToString());
                        }
                        else
                        {
                            ErrorMsg = ResourceHelper.GetText("Error while saving configuration");
                        }

                        await DisplayAlert(ResourceHelper.GetText("Error"), ErrorMsg, ResourceHelper.GetText("OK"));
                    }
                    else
                    {
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    await DisplayAlert(ResourceHelper.GetText("Error"), ResourceHelper.GetText("Invalid configuration name"), ResourceHelper.GetText("OK"));
                }
                
            }
            catch (Exception)
            {
                await DisplayAlert(ResourceHelper.GetText("Error"), ResourceHelper.GetText("Error while saving configuration"), ResourceHelper.GetText("OK"));
            }
        }

        private async void btnRequestAccess_Clicked(object sender, EventArgs e)
        {
            var model = BindingContext as ServicePageViewModel;
            try
            {
                await new ApiServices().RequestServiceMenuAccessAsync(_deviceId, Settings.AccessToken);
                model.ErrorMessage = ResourceHelper.GetText("Access request sent");
            }
            catch (Exception ex)
            {
                model.IsError = true;
                model.ErrorMessage = ApiServices.ParseException(ex);
            }

            model.DisplayActions = false;
        }
    }
}
