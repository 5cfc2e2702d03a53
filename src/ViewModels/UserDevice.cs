/*
 * UserDevice is a bindable view model for one device. Update fills it from a JSON string through
 * Json.NET, and each setter raises PropertyChanged for itself and for the derived strings, image
 * paths, opacities and flags that read it. TemperatureType picks which of three UserTemperature
 * blocks (heater, room, water) supplies the current reading, the setpoint and its limits.
 * Assigning a block can move that selection away from a disabled sensor. The commands call
 * ApiServices with Settings.AccessToken and then pop Navigation. Reconnect notifications are held
 * back for two seconds, so short reconnects are not shown.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using alraBex.Helpers;
using alraBex.Services;
using alraBex.Views;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Essentials;

using System.Windows.Input;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Settings;
using System.Linq;

namespace alraBex.ViewModels
{
    public class UserDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// Must be assigned before EditDeviceCommand or SetOwnerCommand runs, because both end by
        /// popping this navigation stack.
        /// </summary>
        public INavigation Navigation { get; set; }
        #region Properties
        #region Common        
        /// <summary>
        /// Plain auto-properties like this raise no PropertyChanged when Update fills them, so
        /// bound views do not refresh on their own.
        /// </summary>
        public string UserDeviceId { get; set; }
        public string DeviceId { get; set; }
        string _userDeviceId;
        string _tempretureCurrent;
        float _tempretureSet;
        string _logicPowerString, _connectionStateString;
        byte _powerCurrent;
        bool _setTempEnabled;
        bool _isRefused;
        bool _thermostatWater;
        bool _serviceDue;
        /// <summary>
        /// A value of "Unknown" is ignored, so a payload with that name keeps whatever name is
        /// already held (null on a new instance). The setter raises no notification;
        /// EditDeviceCommand raises it after a successful edit.
        /// </summary>
        public string DeviceName
        {
            get => _deviceName;
            set
            {
                if (value == "Unknown")
                    return;
                _deviceName = value;
            }
        }

        public string SerialNumber { get; set; }
        public bool IsOffline { get => !IsOnline; }

        /// <summary>
        /// Recomputed by bindings when IsOnline changes at once, and when IsReconnecting changes
        /// after its delay.
        /// </summary>
        public bool ShowLastActive { get => IsOffline && !IsReconnecting; }

        public string DeviceDescription { get; set; }
        LogicPowerEnum _logicPower;
        /// <summary>
        /// Notifies even when the value is unchanged. It also refreshes the setpoint-enabled flag
        /// and the list icon.
        /// </summary>
        public LogicPowerEnum LogicPower
        {
            get => _logicPower;
            set
            {

                _logicPower = value;
                NotifyPropertyChanged("LogicPower");
                NotifyPropertyChanged("SetTempretureCurrentEnabled");
                NotifyPropertyChanged("ListLogicPowerImageFile");
            }
        }
        public bool ServiceDue
        {
            get => _serviceDue;
            set
            {
                _serviceDue = value;
                NotifyPropertyChanged("ServiceDue");
            }
        }
        /// <summary>
        /// LogicPowerImageFile and ListLogicPowerImageFile call ToLower on this string, so it needs
        /// a value before those are read.
        /// </summary>
        public string LogicPowerString
        {
            get => _logicPowerString;
            set
            {
                if (_logicPowerString == value)
                    return;
                _logicPowerString = value;
                NotifyPropertyChanged("LogicPowerString");
                NotifyPropertyChanged("LogicPowerImageFile");
                NotifyPropertyChanged("ListLogicPowerImageFile");
            }
        }

        /// <summary>
        /// Zero hides the kW text, which is why the two kW properties are refreshed here.
        /// </summary>
        public byte PowerCurrent
        {
            get => _powerCurrent;
            set
            {
                if (_powerCurrent == value)
                    return;
                _powerCurrent = value;
                NotifyPropertyChanged("PowerCurrent");
                NotifyPropertyChanged("PowerCurrentKW");
                NotifyPropertyChanged("PowerCurrentKWVisible");
            }
        }

        public byte PowerSetMaxValue { get; set; } = 1;

        byte _powerMax = 1;
        public byte PowerMax
        {
            get => _powerMax;
            set
            {
                if (_powerMax == value)
                    return;
                _powerMax = value;
                NotifyPropertyChanged("PowerMax");
            }
        }

        string _powerCurrentKW;
        /// <summary>
        /// The stored text is wrapped in parentheses only while PowerCurrent is above zero: "1.5"
        /// gives "(1.5)" at PowerCurrent 3 and "" at 0.
        /// </summary>
        public string PowerCurrentKW { get => PowerCurrentKWVisible ? "(" + _powerCurrentKW + ")" : ""; set { _powerCurrentKW = value; NotifyPropertyChanged("PowerCurrentKW"); } }

        public bool PowerCurrentKWVisible { get => PowerCurrent > 0; }

        /// <summary>
        /// Three image paths are built from this string, so all of them are refreshed when it
        /// changes.
        /// </summary>
        public string ConnectionStateString
        {
            get => _connectionStateString;
            set
            {
                if (_connectionStateString == value)
                    return;
                _connectionStateString = value;
                NotifyPropertyChanged("ConnectionStateString");
                NotifyPropertyChanged("ConnectionStateImageFile");
                NotifyPropertyChanged("ConnectionStateImageFile_Small");
                NotifyPropertyChanged("ListConnectionStateImageFile");
            }
        }
        DateTime _lastActive;
        public DateTime LastActive
        {
            get => _lastActive;
            set
            {
                _lastActive = value;
                NotifyPropertyChanged("LastActive");
                NotifyPropertyChanged("LastActiveTranslated");
            }
        }
        public string LastActiveString { get; set; }
        /// <summary>
        /// The getter formats the current reading of whichever block TemperatureType selects. For
        /// example, Room with currentTemp 215 gives "21.5", a disabled reading gives "" and an
        /// error gives "--.-". The setter only stores a separate field and notifies when that field
        /// changes.
        /// </summary>
        public string TempretureCurrent
        {
            get
            {

                if (TemperatureType == TemperatureTypeEnum.Heater)
                {
                    return TemperatureTypeHeater.current.ToString();
                }
                else if (TemperatureType == TemperatureTypeEnum.Room)
                {
                    return TemperatureTypeHome.current.ToString();
                }
                else if (TemperatureType == TemperatureTypeEnum.Water)
                {
                    return TemperatureTypeWater.current.ToString();
                }
                else
                    return "";
            }
            set
            {
                if (_tempretureCurrent == value)
                    return;
                _tempretureCurrent = value;
                NotifyPropertyChanged("TempretureCurrent");
            }
        }

        /// <summary>
        /// For Room, an enabled external thermostat counts as enabled even when the room sensor
        /// reports the disabled marker. Any type other than the three blocks gives false.
        /// </summary>
        public bool TempretureCurrentEnabled
        {
            get
            {
                if (TemperatureType == TemperatureTypeEnum.Heater)
                {
                    return !TemperatureTypeHeater.current.isDisabled;
                }
                else if (TemperatureType == TemperatureTypeEnum.Room)
                {
                    return !TemperatureTypeHome.current.isDisabled || _exThEnabled;
                }
                else if (TemperatureType == TemperatureTypeEnum.Water)
                {
                    return !TemperatureTypeWater.current.isDisabled;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Any type other than the three blocks gives true here.
        /// </summary>
        public bool SetTempretureCurrentEnabled
        {
            get
            {
                if (TemperatureType == TemperatureTypeEnum.Heater)
                {
                    return TemperatureTypeHeater.isSetEnabled;
                }
                else if (TemperatureType == TemperatureTypeEnum.Room)
                {
                    return TemperatureTypeHome.isSetEnabled;
                }
                else if (TemperatureType == TemperatureTypeEnum.Water)
                {
                    return TemperatureTypeWater.isSetEnabled;
                }
                else
                    return true;
            }
        }

        public bool TempretureHeaterEnabled { get => !TemperatureTypeHeater.current.isDisabled; }
        public bool TempretureHomeEnabled { get => !TemperatureTypeHome.current.isDisabled || _exThEnabled; }
        public bool TempretureWaterEnabled { get => !TemperatureTypeWater.current.isDisabled; }
        /// <summary>
        /// The error banner stays hidden while the device is offline or reconnecting, even when
        /// HasError is true.
        /// </summary>
        public bool DisplayError { get => HasError && IsOnline && !IsReconnecting; }
        /// <summary>
        /// A half-degree setpoint of 45 in the selected block reads as 22.5; any other type gives
        /// float.MaxValue. The setter only stores a separate field and notifies.
        /// </summary>
        public float TempretureSet
        {
            get
            {
                if (TemperatureType == TemperatureTypeEnum.Heater)
                {
                    return (float)TemperatureTypeHeater.set.toDouble;
                }
                else if (TemperatureType == TemperatureTypeEnum.Room)
                {
                    return (float)TemperatureTypeHome.set.toDouble;
                }
                else if (TemperatureType == TemperatureTypeEnum.Water)
                {
                    return (float)TemperatureTypeWater.set.toDouble;
                }
                else return float.MaxValue;
            }
            set
            {
                if (_tempretureSet == value)
                    return;
                _tempretureSet = value;
                NotifyPropertyChanged("TempretureSet");
            }
        }
        /// <summary>
        /// Values 0 to 100 are shown; 101 and above (up to 255 for a byte) hide the fuel display.
        /// </summary>
        public bool IsFuelVisible { get => FuelPercent < 101; }
        public string FuelPercentString { get { return FuelPercent.ToString() + "%"; } }
        byte _fuelPercent;
        public byte FuelPercent
        {
            get => _fuelPercent;
            set
            {
                if (_fuelPercent == value)
                    return;
                _fuelPercent = value;
                NotifyPropertyChanged("FuelPercent");
                NotifyPropertyChanged("FuelPercentString");
                NotifyPropertyChanged("IsFuelVisible");
            }
        }

        /// <summary>
        /// Confirmation feeds the confirmed text, the resend flag and several icons, so each of
        /// them is refreshed here.
        /// </summary>
        public bool IsConfirmed
        {
            get => _isConfirmed;
            set
            {
                if (_isConfirmed == value)
                    return;
                _isConfirmed = value;
                NotifyPropertyChanged("IsConfirmed");
                NotifyPropertyChanged("ConfirmedString");
                NotifyPropertyChanged("AllowResendRequest");
                NotifyPropertyChanged("IsOnline");
                NotifyPropertyChanged("ListConnectionStateImageFile");
                NotifyPropertyChanged("StateImageFile");
                NotifyPropertyChanged("ListLogicPowerImageFile");
            }
        }
        public bool ShowOnline { get => IsConfirmed && !IsOnline; }
        /// <summary>
        /// Resending is offered only while the request is neither confirmed nor refused.
        /// </summary>
        public bool AllowResendRequest { get => !_isConfirmed && !IsRefused; }
        public bool IsRefused
        {
            get => _isRefused;
            set
            {
                if (_isRefused == value)
                    return;
                _isRefused = value;
                NotifyPropertyChanged("IsRefused");
                NotifyPropertyChanged("ConfirmedString");
                NotifyPropertyChanged("AllowResendRequest");
            }
        }
        public bool IsWaitingResponse { get; set; }

        string _stateString;
        StateEnum _state;

        bool _exThState;

        bool _exThEnabled;
        /// <summary>
        /// Reads false unless Room is selected. The setter compares against the stored flag
        /// whatever the type. It then refreshes every temperature-derived property, because the
        /// room enabled flags include this value.
        /// </summary>
        public bool ExThEnabled
        {
            get => TemperatureType == TemperatureTypeEnum.Room ? _exThEnabled : false;
            set
            {
                if (_exThEnabled == value)
                    return;

                _exThEnabled = value;
                NotifyPropertyChanged("ExThEnabled");
                NotifyTemperatureChanged();
            }
        }

        public bool ExThState
        {
            get => _exThState;
            set
            {
                if (_exThState == value)
                    return;
                _exThState = value;
                NotifyPropertyChanged("ExThState");
                NotifyPropertyChanged("ExThStateString");
                NotifyPropertyChanged("ThermostatImageFile");
                NotifyPropertyChanged("ExThEnabled");
            }
        }

        /// <summary>
        /// Also feeds ThermostatImageFile, where it is lowercased to give "termostat_on.png" or
        /// "termostat_off.png".
        /// </summary>
        public string ExThStateString
        {
            get
            {
                return ExThState ? "ON" : "OFF";
            }
        }

        public bool WaitOn { get; set; }
        public bool SetTempEnabled
        {
            get => _setTempEnabled;
            set
            {
                _setTempEnabled = value;
                NotifyPropertyChanged("SetTempEnabled");
            }
        }
        public bool ThermostatWater
        {
            get => _thermostatWater;
            set
            {
                if (_thermostatWater == value)
                    return;
                _thermostatWater = value;
                NotifyPropertyChanged("ThermostatWater");
            }
        }

        HeatingModeEnum _operationMode;

        public HeatingModeEnum OperationMode
        {
            get => _operationMode;
            set
            {
                if (_operationMode == value)
                    return;
                _operationMode = value;
                NotifyPropertyChanged("OperationMode");
                NotifyPropertyChanged("OperationModeFileName");
            }
        }

        /// <summary>
        /// Any mode other than the three named ones falls through to mode_4.
        /// </summary>
        public string OperationModeFileName
        {
            get
            {
                if (_operationMode == HeatingModeEnum.Combined)
                {
                    return "resource://alraBex.Resources.svg_icons.mode_1.svg";
                }
                else if (_operationMode == HeatingModeEnum.CombinedDHWPriority)
                {
                    return "resource://alraBex.Resources.svg_icons.mode_2.svg";
                }
                else if (_operationMode == HeatingModeEnum.DHW)
                {
                    return "resource://alraBex.Resources.svg_icons.mode_3.svg";
                }
                else
                {
                    return "resource://alraBex.Resources.svg_icons.mode_4.svg";
                }
            }
        }

        /// <summary>
        /// After storing, the check applies to the block that is currently selected, not always
        /// Room. If that block's reading is disabled, the selection moves to Heater when the heater
        /// sensor is enabled, otherwise to Water. The switch writes the field directly, so no
        /// TemperatureType notification is raised; NotifyTemperatureChanged refreshes the
        /// dependents instead.
        /// </summary>
        UserTemperature _temperatureTypeHome;
        public UserTemperature TemperatureTypeHome
        {
            get => _temperatureTypeHome;
            set
            {
                _temperatureTypeHome = value;
                if (!TempretureCurrentEnabled)
                {
                    if (TempretureHeaterEnabled)
                    {
                        _temperatureType = TemperatureTypeEnum.Heater;
                    }
                    else
                    {
                        _temperatureType = TemperatureTypeEnum.Water;
                    }
                }
                NotifyPropertyChanged("TemperatureTypeHome");
                NotifyTemperatureChanged();
            }
        }

        UserTemperature _temperatureTypeWater;
        /// <summary>
        /// Same fallback as the room block, but preferring Room, then Heater. ModeImageOpacity is
        /// also refreshed because it reads the water sensor.
        /// </summary>
        public UserTemperature TemperatureTypeWater
        {
            get => _temperatureTypeWater;
            set
            {
                _temperatureTypeWater = value;
                if (!TempretureCurrentEnabled)
                {
                    if (TempretureHomeEnabled)
                    {
                        _temperatureType = TemperatureTypeEnum.Room;
                    }
                    else
                    {
                        _temperatureType = TemperatureTypeEnum.Heater;
                    }
                }

                NotifyPropertyChanged("TemperatureTypeWater");
                NotifyTemperatureChanged();
                NotifyPropertyChanged("ModeImageOpacity");
            }
        }

        UserTemperature _temperatureTypeHeater;
        /// <summary>
        /// Same fallback as the room block, but preferring Room, then Water.
        /// </summary>
        public UserTemperature TemperatureTypeHeater
        {
            get => _temperatureTypeHeater;
            set
            {
                _temperatureTypeHeater = value;
                if (!TempretureCurrentEnabled)
                {
                    if (TempretureHomeEnabled)
                    {
                        _temperatureType = TemperatureTypeEnum.Room;
                    }
                    else
                    {
                        _temperatureType = TemperatureTypeEnum.Water;
                    }
                }
                NotifyPropertyChanged("TemperatureTypeHeater");
                NotifyTemperatureChanged();
            }
        }


        TemperatureTypeEnum _temperatureType;
        /// <summary>
        /// Unlike the block setters, this raises TemperatureType itself and skips equal values.
        /// </summary>
        public TemperatureTypeEnum TemperatureType
        {
            get => _temperatureType;
            set
            {
                if (_temperatureType == value)
                    return;
                _temperatureType = value;
                NotifyPropertyChanged("TemperatureType");
                NotifyTemperatureChanged();
            }
        }

        /// <summary>
        /// Raises every property computed from the selection or from the three blocks, so that
        /// bindings re-read all of them after any one changes.
        /// </summary>
        private void NotifyTemperatureChanged()
        {
            NotifyPropertyChanged("TemperatureTypeHomeOpacity");
            NotifyPropertyChanged("TemperatureTypeWaterOpacity");
            NotifyPropertyChanged("TemperatureTypeHeaterOpacity");
            NotifyPropertyChanged("ThermostatWaterString");
            NotifyPropertyChanged("TempretureCurrent");
            NotifyPropertyChanged("TempretureCurrentEnabled");
            NotifyPropertyChanged("TempretureHeaterEnabled");
            NotifyPropertyChanged("TempretureWaterEnabled");
            NotifyPropertyChanged("TempretureHomeEnabled");
            NotifyPropertyChanged("TempretureSet");
            NotifyPropertyChanged("TempSetMinValue");
            NotifyPropertyChanged("TempSetMaxValue");
            NotifyPropertyChanged("SetTempretureCurrentEnabled");
            NotifyPropertyChanged("ExThEnabled");
            NotifyPropertyChanged("ExThState");
        }

        /// <summary>
        /// The selected block is drawn at full opacity and the other two at 0.30.
        /// </summary>
        public double TemperatureTypeHomeOpacity
        {
            get => _temperatureType == TemperatureTypeEnum.Room ? 1 : 0.30;
        }
        public double TemperatureTypeWaterOpacity
        {
            get => _temperatureType == TemperatureTypeEnum.Water ? 1 : 0.30;
        }
        public double TemperatureTypeHeaterOpacity
        {
            get => _temperatureType == TemperatureTypeEnum.Heater ? 1 : 0.30;
        }
        public string StateToDisplay { get; set; }
        public StateEnum State
        {
            get => _state;
            set
            {
                if (_state == value)
                    return;
                _state = value;
                NotifyPropertyChanged("State");
                NotifyPropertyChanged("StateString");
                NotifyPropertyChanged("StateImageFile");
            }
        }
        /// <summary>
        /// Off shows nothing; any other state is looked up as localized text keyed by the enum
        /// name, for example State.ToString().
        /// </summary>
        public string StateString
        {
            get
            {
                if (State == StateEnum.Off)
                {
                    return string.Empty;
                }
                else
                    return ResourceHelper.GetText(State.ToString());
            }
        }
        bool _isOnline;
        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged, and refreshes each
        /// online-dependent flag and icon.
        /// </summary>
        public bool IsOnline
        {
            get => _isOnline;
            set
            {
                _isOnline = value;
                NotifyPropertyChanged("IsOnline");
                NotifyPropertyChanged("IsErrorState");
                NotifyPropertyChanged("DisplayError");
                NotifyPropertyChanged("IsOffline");
                NotifyPropertyChanged("ShowLastActive");
                NotifyPropertyChanged("ShowOnline");
                NotifyPropertyChanged("ListConnectionStateImageFile");
            }
        }
        bool _hasError;
        bool _isReconnecting;
        string _deviceName;
        bool _isConfirmed;

        public bool HasError
        {
            // The thermostat-off description is not counted as an error, so it never shows the
            // error banner; an error without a description is.
            get => _hasError && (ErrorDesc == null || !ErrorThermostat.Contains(ErrorDesc));
            set
            {

                _hasError = value;
                NotifyPropertyChanged("HasError");
                NotifyPropertyChanged("IsErrorState");
                NotifyPropertyChanged("DisplayError");
            }
        }
        public bool IsErrorState { get => HasError || !IsOnline || IsReconnecting; }
        /// <summary>
        /// The field changes at once, but the notifications wait 2000 ms when set to true and 0 ms
        /// when set to false. If true is followed by false within two seconds, the false
        /// notifications fire first. The later true notifications then re-read false, so a brief
        /// reconnect never shows.
        /// </summary>
        public bool IsReconnecting
        {
            get => _isReconnecting;
            set
            {
                _isReconnecting = value;
                var delay = value ? 2000 : 0;

                NotifyPropertyChangedDelayed("IsReconnecting", delay);
                NotifyPropertyChangedDelayed("IsErrorState", delay);
                NotifyPropertyChangedDelayed("DisplayError", delay);
                NotifyPropertyChangedDelayed("ShowLastActive", delay);
            }
        }

        string _errorDesc;
        /// <summary>
        /// HasError depends on this text through the thermostat check, so the error flags are
        /// refreshed along with the translated text.
        /// </summary>
        public string ErrorDesc
        {
            get => _errorDesc;
            set
            {
                if (_errorDesc == value)
                    return;
                _errorDesc = value;
                NotifyPropertyChanged("ErrorDesc");
                NotifyPropertyChanged("ErrorDescTranslated");
                NotifyPropertyChanged("HasError");
                NotifyPropertyChanged("IsErrorState");
                NotifyPropertyChanged("DisplayError");
            }
        }
        /// <summary>
        /// HasError uses a substring test against this text, so "Thermostat Off" alone also counts
        /// as the thermostat case.
        /// </summary>
        const string ErrorThermostat = "Thermostat Off Изключен Термостат";
        /// <summary>
        /// Both the label and the description go through ResourceHelper.GetText.
        /// </summary>
        public string ErrorDescTranslated { get { return ResourceHelper.GetText("Error") + ": " + ResourceHelper.GetText(ErrorDesc); } }
        /// <summary>
        /// Formatted as 24-hour time followed by day/month/two-digit year.
        /// </summary>
        public string LastActiveTranslated { get { return ResourceHelper.GetText("Last active") + ": " + LastActive.ToString("HH:mm:ss dd/MM/yy"); } }
        public bool UserDisabled { get; set; }
        /// <summary>
        /// Uses the selected block's half-degree minimum, so 10 reads as 5.0; any other type gives
        /// float.MaxValue. The setter does nothing, so a two-way binding that writes here changes
        /// nothing.
        /// </summary>
        public double TempSetMinValue
        {
            get
            {
                if (TemperatureType == TemperatureTypeEnum.Heater)
                {
                    return (float)TemperatureTypeHeater.setMin.toDouble;
                }
                else if (TemperatureType == TemperatureTypeEnum.Room)
                {
                    return (float)TemperatureTypeHome.setMin.toDouble;
                }
                else if (TemperatureType == TemperatureTypeEnum.Water)
                {
                    return (float)TemperatureTypeWater.setMin.toDouble;
                }
                else return float.MaxValue;
            }
            set
            {
            }
        }

        /// <summary>
        /// Uses the selected block's half-degree maximum. A raw 0 reads as 0.0 and also marks the
        /// setpoint as disabled.
        /// </summary>
        public double TempSetMaxValue
        {
            get
            {
                if (TemperatureType == TemperatureTypeEnum.Heater)
                {
                    return (float)TemperatureTypeHeater.setMax.toDouble;
                }
                else if (TemperatureType == TemperatureTypeEnum.Room)
                {
                    return (float)TemperatureTypeHome.setMax.toDouble;
                }
                else if (TemperatureType == TemperatureTypeEnum.Water)
                {
                    return (float)TemperatureTypeWater.setMax.toDouble;
                }
                else return float.MaxValue;
            }
            set
            {
            }
        }

        public string Misc { get; set; }
        public string Version { get; set; }
        public byte FwVersion { get; set; }
        public bool SetTempLegacy { get; set; }

        #endregion

        #region User Management
        public bool IsOwner { get; set; }
        public bool IsOwnerSet { get; set; }
        public bool IsParameterAccesEnabled { get; set; }
        public string TimeZoneId { get; set; }
        #endregion
        #region UserRoles
        public bool IsUserServiceAccessDisabled { get; set; }
        /// <summary>
        /// ADMIN or SERVICETECHNICIAN in Settings.UserRoles always opens the page. Any other user
        /// needs device parameter access without the user service restriction. Settings.UserRoles
        /// must already be filled, for example by RetrieveRoles.
        /// </summary>
        public bool IsParameterPageEnabled
        {
            get => Settings.UserRoles.Contains("ADMIN") || Settings.UserRoles.Contains("SERVICETECHNICIAN") || (!IsUserServiceAccessDisabled && IsParameterAccesEnabled);
        }
        public bool IsStatsHistoryEnabled { get; set; }
        /// <summary>
        /// The roles are fetched through ErrorHandler with no message. The page flag is re-notified
        /// only after the roles have been stored.
        /// </summary>
        public async Task RetrieveRoles()
        {
            await ErrorHandler.DoActionWithError(async () =>
            {
                Settings.UserRoles = await new ApiServices().GetUserRoleList(Settings.AccessToken);
                NotifyPropertyChanged("IsParameterPageEnabled");
                return true;
            }, null);
        }
        #endregion
        #endregion
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Events Handlers
        /// <summary>
        /// Every call in this class passes the name explicitly, so the caller-name default is not
        /// relied on.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// async void: the calling setter returns before the delay ends and cannot observe when the
        /// event fires.
        /// </summary>
        async void NotifyPropertyChangedDelayed([CallerMemberName] string propertyName = "", int delay = 2000)
        {
            await Task.Delay(delay);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Methods
        /// <summary>
        /// A null or empty string leaves the object untouched. Otherwise Json.NET assigns matching
        /// properties through their setters in the order they appear in the JSON, so all
        /// notifications fire. That order matters because the block setters inspect the selection
        /// current at the time they run. Returns this so calls can be chained.
        /// </summary>
        public UserDevice Update(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                return this;
            }
            JsonConvert.PopulateObject(jsonString, this);

            return this;
        }
        #endregion
        #region Commands
        private readonly ApiServices _apiServices = new ApiServices();
        /// <summary>
        /// Each read builds a new command. A name shorter than 2 characters shows an alert and
        /// leaves the page open. The time zone is sent only after a successful rename and when
        /// TimeZoneId is set. Either failure shows an alert, and the page is still popped. An
        /// exception shows the same alert without popping.
        /// </summary>
        public ICommand EditDeviceCommand
        {
            get => new AsyncCommand(async () =>
 {
     try
     {
         if (string.IsNullOrEmpty(DeviceName) || DeviceName.Length < 2)
         {
             await Application.Current.MainPage.DisplayAlert(ResourceHelper.GetText("Error"), ResourceHelper.GetText("Device Name must be at least 2 symbols"), ResourceHelper.GetText("OK"));
             return;
         }
         bool result = await _apiServices.EditDevice(DeviceId, DeviceName, Settings.AccessToken);
         if (result)
         {
             NotifyPropertyChanged(nameof(DeviceName));
         }
         if (result && !string.IsNullOrEmpty(TimeZoneId))
         {
             result = await _apiServices.SetTimeZone(DeviceId, TimeZoneId, Settings.AccessToken);
         }
         if (!result)
         {
             await Application.Current.MainPage.DisplayAlert(ResourceHelper.GetText("Error"), ResourceHelper.GetText("Failed to modify device"), ResourceHelper.GetText("OK"));
         }
         await Navigation.PopAsync();
     }
     catch (Exception)
     {
         await Application.Current.MainPage.DisplayAlert(ResourceHelper.GetText("Error"), ResourceHelper.GetText("Failed to modify device"), ResourceHelper.GetText("OK"));
     }
 });

        }

        /// <summary>
        /// The page is popped only when ErrorHandler reports success; failures are reported with
        /// the "Set owner failed" message.
        /// </summary>
        public ICommand SetOwnerCommand
        {
            get => new AsyncCommand(async () =>
 {
     bool res = await ErrorHandler.DoActionWithError(async () =>
     {
         return await _apiServices.SetOwnerAsync(DeviceId, UserDeviceId, Settings.AccessToken);
     }, "Set owner failed");

     if (res)
     {
         await Navigation.PopAsync();
     }
 });
        }
        #endregion
        #region API fields
        bool _thermostatOff;
        Helpers.ModeEnum _mode;
        Helpers.OpModeEnum _opmode;
        string _tempboil;
        decimal _energydaykwh;
        int _powin;
        bool _tempReached;

        /// <summary>
        /// Selects which fields drive the list and state icons: hwVoltic uses Mode and OpMode,
        /// every other type uses LogicPowerString and State.
        /// </summary>
        public HWType DeviceHWType { get; set; } = HWType.hwSollaVio;
        /// <summary>
        /// Also feeds ListLogicPowerImageFile and StateImageFile, so both are refreshed here.
        /// </summary>
        public Helpers.ModeEnum Mode
        {
            get => _mode;
            set
            {
                _mode = value;
                NotifyPropertyChanged("Mode");
                NotifyPropertyChanged("ListLogicPowerImageFile");
                NotifyPropertyChanged("StateImageFile");
            }
        }
        /// <summary>
        /// StateImageFile reads this only on hwVoltic, but it is refreshed here either way.
        /// </summary>
        public Helpers.OpModeEnum OpMode
        {
            get => _opmode;
            set
            {
                _opmode = value;
                NotifyPropertyChanged("OpMode");
                NotifyPropertyChanged("StateImageFile");
            }
        }
        public string TempBoil
        {
            get => _tempboil;
            set
            {
                _tempboil = value;
                NotifyPropertyChanged("TempBoil");
            }
        }
        public decimal EnergyDayKWh
        {
            get => _energydaykwh;
            set
            {
                _energydaykwh = value;
                NotifyPropertyChanged("EnergyDayKWh");
            }
        }
        public int PowIn
        {
            get => _powin;
            set
            {
                _powin = value;
                NotifyPropertyChanged("PowIn");
            }
        }
        public bool TempReached
        {
            get => _tempReached;
            set
            {
                _tempReached = value;
                NotifyPropertyChanged("TempReached");
            }
        }
        public bool ThermostatOff
        {
            get => _thermostatOff;
            set
            {
                _thermostatOff = value;
                NotifyPropertyChanged("ThermostatOff");
            }
        }

        public string ThermostatImageFile
        {
            get
            {
                return "termostat_" + ExThStateString.ToLower() + ".png";
            }
        }
        public string LogicPowerImageFile
        {
            get
            {
                return "resource://alraBex.Resources.svg_icons.button_" + LogicPowerString.ToLower() + ".svg";
            }
        }

        /// <summary>
        /// On hwVoltic the lowercased Mode enum name picks the icon; otherwise the lowercased
        /// LogicPowerString does.
        /// </summary>
        public string ListLogicPowerImageFile
        {
            get
            {
                return "resource://alraBex.Resources.svg_icons.events_" + (DeviceHWType == HWType.hwVoltic ? Mode.ToString().ToLower() : LogicPowerString.ToLower()) + ".svg";
            }
        }
        public string StateImageFile
        {
            get
            {
                return "resource://alraBex.Resources.svg_icons." + (DeviceHWType == HWType.hwVoltic ? OpMode.ToString().ToLower() : State.ToString().ToLower()) + ".svg";
            }
        }
        /// <summary>
        /// The null-conditional call turns a null string into an empty name, giving a path that
        /// ends in "svg_icons..svg".
        /// </summary>
        public string ConnectionStateImageFile
        {
            get
            {
                return "resource://alraBex.Resources.svg_icons." + ConnectionStateString?.ToLower() + ".svg";
            }
        }

        /// <summary>
        /// When offline, the name gets an "events_" prefix, so the list picks a different icon for
        /// the same connection state.
        /// </summary>
        public string ListConnectionStateImageFile => "resource://alraBex.Resources.svg_icons." + (!IsOnline ? "events_" : "") + ConnectionStateString?.ToLower() + ".svg";
        /// <summary>
        /// Dummmy shows nothing, Heater shows "Boiler" and Room shows "Room"; any other type falls
        /// through to "DHW".
        /// </summary>
        public string ThermostatWaterString
        {
            get
            {
                if (TemperatureType == TemperatureTypeEnum.Dummmy)
                {
                    return string.Empty;
                }
                else
                    return TemperatureType == TemperatureTypeEnum.Heater ? ResourceHelper.GetText("Boiler") : (TemperatureType == TemperatureTypeEnum.Room ? ResourceHelper.GetText("Room") : ResourceHelper.GetText("DHW"));
            }
        }

        /// <summary>
        /// A refusal takes precedence over confirmation; a confirmed request shows no text.
        /// </summary>
        public string ConfirmedString
        {
            get
            {
                return IsRefused ? ResourceHelper.GetText("Refused") : (IsConfirmed ? string.Empty : ResourceHelper.GetText("Unconfirmed"));
            }
        }

        /// <summary>
        /// Depends on the water sensor itself, not on the selection, so only the water block setter
        /// refreshes it.
        /// </summary>
        public double ModeImageOpacity
        {
            get => TemperatureTypeWater.isTempEnabled ? 1d : 0.3;
        }
        /// <summary>
        /// These measurement fields are plain auto-properties: Update fills them, but no
        /// notification is raised when they change.
        /// </summary>
        public double TempFumes { get; set; }

        public double TempHeater { get; set; }

        public double TempRoom { get; set; }

        public double TempDHW { get; set; }

        public byte IrValue { get; set; }
        public byte IrSec { get; set; }

        public byte FumesFanPercent { get; set; }

        public decimal SchneckOnSec { get; set; }

        public decimal SchneckCurrent { get; set; }

        public bool OutLighter { get; set; }
        public bool OutSchneck2 { get; set; }
        public bool OutHeatPump { get; set; }
        public bool OutDHWPump { get; set; }

        public bool OutCleaner { get; set; }

        public bool InE1 { get; set; }
        public bool InE2 { get; set; }
        public bool InExThermo { get; set; }
        public bool InLevel { get; set; }

        public string OperationTime { get; set; }
    }

    #endregion
}
