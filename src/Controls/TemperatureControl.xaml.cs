/*
 * A temperature panel that shows a room's temperature type, current reading, operation mode, power
 * mode and target temperature. Values come in through bindable properties, and the
 * OnPropertyChanged override copies each one onto the child views. The target-temperature spinner
 * reports user edits through OnSetTemperatureChanged. Power changes go through a popup whose
 * buttons raise OnLogicPowerChanged and then set LogicPower. SetControlsFromExtThermState switches
 * the panel between external-thermostat mode and the editable set-temperature mode, and several
 * property changes and binding-context changes call it again.
 */
using FFImageLoading.Svg.Forms;
using Syncfusion.XForms.PopupLayout;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using alraBex.Helpers;
using FFImageLoading.Forms;
using Syncfusion.SfNumericUpDown.XForms;

namespace alraBex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemperatureControl : ContentView
    {
        public TemperatureControl()
        {

            InitializeComponent();

            // The handler raises OnSetTemperatureChanged with the spinner's new value. It does not
            // write SetTemperature, so listeners learn of user edits through the event rather than
            // through the TwoWay property.
            this.NumericUpDown.OnValueChanged += (newValue) =>
            {
                OnSetTemperatureChanged?.Invoke(newValue);
            };
        }

        #region Events

        /// <summary>
        /// Raised from the constructor's spinner hook with the value the user picked.
        /// </summary>
        public event SetTemperatureChangedCallback OnSetTemperatureChanged;
        /// <summary>
        /// Raised by the popup buttons before LogicPower is assigned, so subscribers receive the
        /// new mode while the property still holds the old one.
        /// </summary>
        public event LogicPowerChangedCallback OnLogicPowerChanged;

        #endregion

        #region Bindable properties

        public string TemperatureType
        {
            get { return (string)GetValue(TemperatureTypeProperty); }
            set { SetValue(TemperatureTypeProperty, value); }
        }

        public string CurrentTemperature
        {
            get { return (string)GetValue(CurrentTemperatureProperty); }
            set { SetValue(CurrentTemperatureProperty, value); }
        }

        public StateEnum OperationMode
        {
            get { return (StateEnum)GetValue(OperationModeProperty); }
            set { SetValue(OperationModeProperty, value); }
        }

        public float SetTemperature
        {
            get { return (float)GetValue(SetTemperatureProperty); }
            set { SetValue(SetTemperatureProperty, value); }
        }

        public LogicPowerEnum LogicPower
        {
            get { return (LogicPowerEnum)GetValue(LogicPowerProperty); }
            set { SetValue(LogicPowerProperty, value); }
        }

        public bool SetTemperatureEnabled
        {
            get { return (bool)GetValue(SetTemperatureEnabledProperty); }
            set { SetValue(SetTemperatureEnabledProperty, value); }
        }

        public float SetTempMin
        {
            get { return (float)GetValue(SetTempMinProperty); }
            set { SetValue(SetTempMinProperty, value); }
        }

        public float SetTempMax
        {
            get { return (float)GetValue(SetTempMaxProperty); }
            set { SetValue(SetTempMaxProperty, value); }
        }

        public bool ExternalThermEnabled
        {
            get { return (bool)GetValue(ExternalThermEnabledProperty); }
            set { SetValue(ExternalThermEnabledProperty, value); }
        }

        public bool ExternalThermState
        {
            get { return (bool)GetValue(ExternalThermStateProperty); }
            set { SetValue(ExternalThermStateProperty, value); }
        }

        #endregion

        #region Binding properties

        /// <summary>
        /// Every property is created without callbacks, so all reactions to changes happen in the
        /// OnPropertyChanged override, which matches on PropertyName.
        /// </summary>
        public static readonly BindableProperty TemperatureTypeProperty = BindableProperty.Create("TemperatureType", typeof(string), typeof(TemperatureControl), null, BindingMode.OneWay, null, null, null, null, null);
        public static readonly BindableProperty CurrentTemperatureProperty = BindableProperty.Create("CurrentTemperature", typeof(string), typeof(TemperatureControl), null, BindingMode.OneWay, null, null, null, null, null);
        /// <summary>
        /// Defaults to StateEnum.Off, which OnPropertyChanged shows as an empty mode label.
        /// </summary>
        public static readonly BindableProperty OperationModeProperty = BindableProperty.Create("OperationMode", typeof(StateEnum), typeof(TemperatureControl), StateEnum.Off, BindingMode.OneWay, null, null, null, null, null);

        public static readonly BindableProperty SetTemperatureProperty = BindableProperty.Create("SetTemperature", typeof(float), typeof(tNumericUpDownControl), (float)0, BindingMode.TwoWay, null, null, null, null, null);
        /// <summary>
        /// TwoWay lets a mode picked in the popup flow back to the bound source when the tap
        /// handler assigns LogicPower.
        /// </summary>
        public static readonly BindableProperty LogicPowerProperty = BindableProperty.Create("LogicPower", typeof(LogicPowerEnum), typeof(TemperatureControl), LogicPowerEnum.off, BindingMode.TwoWay, null, null, null, null, null);
        /// <summary>
        /// Defaults to true, so the spinner is editable until a binding turns this off.
        /// </summary>
        public static readonly BindableProperty SetTemperatureEnabledProperty = BindableProperty.Create("SetTemperatureEnabled", typeof(bool), typeof(TemperatureControl), true, BindingMode.OneWay, null, null, null, null, null);
        public static readonly BindableProperty SetTempMinProperty = BindableProperty.Create("SetTempMin", typeof(float), typeof(tNumericUpDownControl), (float)0, BindingMode.TwoWay, null, null, null, null, null);
        public static readonly BindableProperty SetTempMaxProperty = BindableProperty.Create("SetTempMax", typeof(float), typeof(tNumericUpDownControl), (float)0, BindingMode.TwoWay, null, null, null, null, null);
        /// <summary>
        /// Defaults to true, so before any binding the panel starts in external-thermostat mode
        /// with the spinner hidden.
        /// </summary>
        public static readonly BindableProperty ExternalThermEnabledProperty = BindableProperty.Create("ExternalThermEnabled", typeof(bool), typeof(TemperatureControl), true, BindingMode.OneWay, null, null, null, null, null);
        public static readonly BindableProperty ExternalThermStateProperty = BindableProperty.Create("ExternalThermState", typeof(bool), typeof(TemperatureControl), true, BindingMode.OneWay, null, null, null, null, null);

        #endregion

        #region Delegates 

        /// <summary>
        /// Signature for the set-temperature notification, which carries the spinner's new value.
        /// </summary>
        public delegate void SetTemperatureChangedCallback(float newValue);
        /// <summary>
        /// Signature for the power-mode notification, which carries the mode chosen in the popup.
        /// </summary>
        public delegate void LogicPowerChangedCallback(LogicPowerEnum newValue);

        #endregion

        #region Methods

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Xamarin.Forms reports a size of -1 before the first real layout, so that pass is
            // ignored.
            if (width < 0)
            {
                return;
            }

            // Runs once both children have a measured height. It pulls the temperature stack up
            // over the stroke image. For example, a stroke 40 high gives a top margin of -40 + 10
            // = -30.
            if (stackTemperatures.Height > 0 && imgStroke.Height > 0)
            {
                this.stackTemperatures.Margin = new Thickness(0, -imgStroke.Height + 10, 0, 0);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A new context can bring new ExternalThermEnabled and set-temperature values, so the
            // display mode is recomputed here.
            SetControlsFromExtThermState();
        }

        void LogicPower_Tapped(object sender, EventArgs e)

        {
            // A new popup is built on every tap, so its buttons always reflect the LogicPower
            // value at the moment the popup is shown.
            var popup = GetPopup();
            popup.Show(false);
        }

        SfPopupLayout GetPopup()
        {
            var popup = new SfPopupLayout();
            

            // The template reads LogicPower when it builds its content, and it adds a button for
            // each mode except the current one. For example, when the mode is auto, only the on
            // and off buttons appear.
            var contentTemplate = new DataTemplate(() =>
            {
                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(28, 10, 10, 10),
                    HorizontalOptions = LayoutOptions.Center
                };

                TapGestureRecognizer tapGestureTurnOnAuto;
                SvgCachedImage imgAuto;
                if (LogicPower != LogicPowerEnum.auto)
                {
                    tapGestureTurnOnAuto = new TapGestureRecognizer();
                    // Each button gets its own recognizer. The handler notifies listeners, stores
                    // the new mode, which refreshes imgLogicPower through OnPropertyChanged, and
                    // then closes the popup.
                    tapGestureTurnOnAuto.Tapped += (s, ee) => {
                        OnLogicPowerChanged?.Invoke(LogicPowerEnum.auto);
                        LogicPower = LogicPowerEnum.auto;
                        popup.IsOpen = false;
                    };

                    imgAuto = new SvgCachedImage
                    {
                        Source = $"resource://alraBex.Resources.svg_icons.button_auto.svg",
                        WidthRequest = 120
                    };
                    imgAuto.GestureRecognizers.Add(tapGestureTurnOnAuto);
                    stackLayout.Children.Add(imgAuto);
                }

                if (LogicPower != LogicPowerEnum.on)
                {
                    // The variable is reused, but a new recognizer instance is assigned, so the
                    // auto and on buttons keep separate handlers.
                    tapGestureTurnOnAuto = new TapGestureRecognizer();
                    tapGestureTurnOnAuto.Tapped += (s, ee) => {
                        OnLogicPowerChanged?.Invoke(LogicPowerEnum.on);
                        LogicPower = LogicPowerEnum.on;
                        popup.IsOpen = false;
                    };

                    // The on button is drawn from a language-specific image, for example
                    // button_on_BG.svg for a Bulgarian culture.
                    string suffix = localizeSuffix();

                    imgAuto = new SvgCachedImage
                    {
                        Source = $"resource://alraBex.Resources.svg_icons.button_on{suffix}.svg",
                        WidthRequest = 120
                    };
                    imgAuto.GestureRecognizers.Add(tapGestureTurnOnAuto);
                    stackLayout.Children.Add(imgAuto);
                }

                if (LogicPower != LogicPowerEnum.off)
                {
                    TapGestureRecognizer tapGestureTurnOff = new TapGestureRecognizer();
                    tapGestureTurnOff.Tapped += (s, ee) =>
                    {
                        OnLogicPowerChanged?.Invoke(LogicPowerEnum.off);
                        LogicPower = LogicPowerEnum.off;
                        popup.IsOpen = false;
                    };

                    var imgOff = new SvgCachedImage
                    {
                        Source = $"resource://alraBex.Resources.svg_icons.button_off.svg",
                        WidthRequest = 120
                    };
                    imgOff.GestureRecognizers.Add(tapGestureTurnOff);
                    stackLayout.Children.Add(imgOff);
                }

                return stackLayout;
            });

            popup.PopupView.ContentTemplate = contentTemplate;
            popup.PopupView.ShowFooter = false;
            popup.PopupView.ShowCloseButton = false;
            popup.PopupView.BackgroundColor = Color.FromHex("#ececed");

            // The header is a bold label built from the localized "Power" text.
            var headerTemplate = new DataTemplate(() =>
            {
                return new Label
                {
                    Text = ResourceHelper.GetText("Power"),
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = Color.FromHex("#214467"),
                    TextColor = Color.FromHex("#ececed"),
                    FontSize = 16,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                    VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                };
            });
            popup.PopupView.HeaderTemplate = headerTemplate;

            popup.PopupView.PopupStyle.BorderThickness = 0;
            popup.PopupView.HeightRequest = 250;

            return popup;
        }

        string localizeSuffix()
        {
            // Reads the current thread's culture, so the result follows whatever culture that
            // thread holds.
            string languageCode = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            switch (languageCode)
            {
                case "en":
                case "bg":
                case "ro":
                    // Only these three languages have their own images. For example, "ro" gives
                    // "_RO" and "de" gives "", which falls back to button_on.svg.
                    return "_" + languageCode.ToUpper();
                default:
                    return "";
            }

        }

        void Handle_Opening(object sender, CancelEventArgs e)
        {
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == TemperatureTypeProperty.PropertyName)
            {
                lblTemperatureType.Text = TemperatureType;
            }
            else if (propertyName == CurrentTemperatureProperty.PropertyName)
            {
                // An empty or null reading shows two spaces; otherwise the degree sign is
                // appended, so "21.5" becomes "21.5˚".
                this.lblCurrentTemp.Text = string.IsNullOrEmpty(CurrentTemperature) ? "  " : CurrentTemperature + "˚";
            }
            else if (propertyName == OperationModeProperty.PropertyName)
            {
                // The label is blanked for Off, but the icon below is still set for every mode,
                // including off.svg for Off.
                this.lblOperationMode.Text = OperationMode == StateEnum.Off ? "" : ResourceHelper.GetText(OperationMode.ToString());
                imgOperationMode.Source = $"resource://alraBex.Resources.svg_icons.{OperationMode.ToString().ToLower()}.svg";
            }
            else if (propertyName == LogicPowerProperty.PropertyName)
            {
                // The enum name is lowercased into the image name. For example, auto gives
                // button_auto.svg, while on in English gives button_on_EN.svg.
                string logicPowerImage = LogicPower.ToString().ToLower();
                if (LogicPower == LogicPowerEnum.on)
                {
                    logicPowerImage += localizeSuffix();
                }

                imgLogicPower.Source = $"resource://alraBex.Resources.svg_icons.button_{logicPowerImage}.svg";
            }
            else if (propertyName == SetTemperatureProperty.PropertyName)
            {
                this.NumericUpDown.Value = SetTemperature;
                // Changing the target can change whether the spinner is visible, since visibility
                // depends on the all-zero check; in external thermostat mode it stays hidden.
                SetControlsFromExtThermState();
            }
            else if (propertyName == SetTempMinProperty.PropertyName)
            {
                // This changes only the spinner's bounds. The all-zero visibility check uses the
                // new bound the next time SetControlsFromExtThermState runs.
                this.NumericUpDown.Minimum = SetTempMin;
            }
            else if (propertyName == SetTempMaxProperty.PropertyName)
            {
                this.NumericUpDown.Maximum = SetTempMax;
            }
            else if (propertyName == SetTemperatureEnabledProperty.PropertyName)
            {
                // Editability and the clock icon depend on this flag, and both are set inside the
                // mode switch.
                SetControlsFromExtThermState();
            }
            else if (propertyName == ExternalThermEnabledProperty.PropertyName)
            {
                SetControlsFromExtThermState();
            }
            else if (propertyName == ExternalThermStateProperty.PropertyName)
            {
                // This is also set in SetControlsFromExtThermState. Repeating it here updates the
                // icon and the ON/OFF text when only the state changes, with no change of mode.
                imgThermoState.Source = $"resource://alraBex.Resources.svg_icons.hometemp" + (ExternalThermState ? "_active" : "")  + ".svg";
                lblExThState.Text = ExternalThermState ? "ON" : "OFF";
            }
        }

        // Sets the control size and visibility depending on the external thermost enabled property
        private void SetControlsFromExtThermState()
        {
            // In external-thermostat mode the spinner, the current reading and the clock icon are
            // hidden. The thermostat icon and its ON/OFF label are shown in their place.
            if (this.ExternalThermEnabled)
            {
                this.NumericUpDown.IsVisible = false;

                this.imgThermoState.IsVisible = true;

                lblTempThermo.Text = ResourceHelper.GetText("External thermostat");
                this.lblExThState.IsVisible = true;
                this.lblExThState.Text = this.ExternalThermState ? "ON" : "OFF";
                this.lblCurrentTemp.IsVisible = false;

                imgThermoState.Source = "resource://alraBex.Resources.svg_icons.hometemp" + (ExternalThermState ? "_active" : "") + ".svg";

                imgClockTemp.IsVisible = false;
            }
            else
            {
                // Leaving external mode restores the current-temperature label. The spinner's
                // visibility and editability are then left to SetControlsFromSetTemp.
                lblTempThermo.Text = ResourceHelper.GetText("Current") + " t˚";
                this.imgThermoState.IsVisible = false;
                this.lblExThState.IsVisible = false;
                this.lblCurrentTemp.IsVisible = true;

                SetControlsFromSetTemp();
            }
        }

        private void SetControlsFromSetTemp()
        {
            // The spinner is hidden only when target, minimum and maximum are all exactly zero.
            // For example, 0, 0 and 0 hide it, while 0, 5 and 30 show it.
            bool isSetTempVisible = !(this.SetTemperature == 0 && this.SetTempMin == 0 && this.SetTempMax == 0);
            this.NumericUpDown.IsVisible = isSetTempVisible;
            // The spinner stays visible when disabled; it only stops accepting edits.
            this.NumericUpDown.IsModifiable = this.SetTemperatureEnabled;
            // The clock icon marks a target that is shown but not editable. For example, with
            // SetTemperatureEnabled false and a nonzero range, the clock is shown.
            this.imgClockTemp.IsVisible = !this.SetTemperatureEnabled && isSetTempVisible;
        }

        #endregion
    }
}
