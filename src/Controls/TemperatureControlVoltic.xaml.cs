/*
 * A content view that shows a boiler's current temperature, operation mode, power mode and
 * incoming power, and lets the user pick a new power mode from a popup. Six bindable properties
 * carry the state in; none has its own change callback, so the OnPropertyChanged override routes
 * each change to the labels and images it affects. Tapping the power-mode control builds a fresh
 * popup listing the modes other than the current one. Choosing one raises OnPowerModeChanged,
 * stores the new PowerMode and closes the popup.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FFImageLoading.Svg.Forms;
using Syncfusion.XForms.PopupLayout;

using alraBex.Helpers;

namespace alraBex.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TemperatureControlVoltic : ContentView
	{
		/// <summary>
		/// Changes to this and the other properties are handled in the OnPropertyChanged override
		/// rather than through a propertyChanged delegate, which is why every delegate here is
		/// null.
		/// </summary>
		public static readonly BindableProperty CurrentTemperatureProperty = BindableProperty.Create(propertyName: "CurrentTemperature", returnType: typeof(string), declaringType: typeof(TemperatureControlVoltic), defaultValue: null, propertyChanged: null, validateValue: null, defaultValueCreator: null, defaultBindingMode: BindingMode.OneWay);

		public static readonly BindableProperty OperationModeProperty = BindableProperty.Create(propertyName: "OperationMode", returnType: typeof(OpModeEnum), declaringType: typeof(TemperatureControlVoltic), defaultValue: OpModeEnum.Off, propertyChanged: null, validateValue: null, defaultValueCreator: null, defaultBindingMode: BindingMode.OneWay);

		public static readonly BindableProperty PowerInProperty = BindableProperty.Create(propertyName: "PowerIn", returnType: typeof(int), declaringType: typeof(TemperatureControlVoltic), defaultValue: 0, propertyChanged: null, validateValue: null, defaultValueCreator: null, defaultBindingMode: BindingMode.OneWay);

		/// <summary>
		/// The only TwoWay property, so a mode picked in the popup and written to PowerMode also
		/// flows back to the bound source.
		/// </summary>
		public static readonly BindableProperty PowerModeProperty = BindableProperty.Create(propertyName: "PowerMode", returnType: typeof(ModeEnum), declaringType: typeof(TemperatureControlVoltic), defaultValue: ModeEnum.Off, propertyChanged: null, validateValue: null, defaultValueCreator: null, defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty TempReachedProperty = BindableProperty.Create(propertyName: "TempReached", returnType: typeof(bool), declaringType: typeof(TemperatureControlVoltic), defaultValue: false, propertyChanged: null, validateValue: null, defaultValueCreator: null, defaultBindingMode: BindingMode.OneWay);

		public static readonly BindableProperty ThermostatOffProperty = BindableProperty.Create(propertyName: "ThermostatOff", returnType: typeof(bool), declaringType: typeof(TemperatureControlVoltic), defaultValue: false, propertyChanged: null, validateValue: null, defaultValueCreator: null, defaultBindingMode: BindingMode.OneWay);

		/// <summary>
		/// Raised from the popup with the chosen mode, just before PowerMode is assigned.
		/// </summary>
		public delegate void PowerModeChangedCallback(ModeEnum newValue);
		public event PowerModeChangedCallback OnPowerModeChanged;

		public TemperatureControlVoltic()
		{
			InitializeComponent();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// Returns early on negative sizes, which the layout system can pass before a real
			// measure.
			if (width < 0) { return; }

			// Applied only once both elements have a measured height. For example, an imgStroke
			// height of 100 gives a top margin of -90, pulling the temperature stack up over the
			// stroke image by all but 10 units.
			if (stackTemperatures.Height > 0 && imgStroke.Height > 0)
			{
				stackTemperatures.Margin = new Thickness(0, -imgStroke.Height+10, 0, 0);
			}
		}
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
		}

		/// <summary>
		/// A new popup is built on every tap, so its menu reflects the PowerMode at that moment.
		/// </summary>
		private void PowerMode_Tapped(object sender, EventArgs e)
		{
			SfPopupLayout popup = GetPopup();
			popup.Show(false);
		}

		SfPopupLayout GetPopup()
		{
			var popup = new SfPopupLayout();

			// The menu offers every mode except the current one. For example, when PowerMode is PV
			// it shows Auto, AC and Off, in that fixed order.
			DataTemplate popupContent = new DataTemplate(() => {
				StackLayout stackMenu = new StackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(10, 10, 10, 10), HorizontalOptions = LayoutOptions.Center };

				if (PowerMode != ModeEnum.Auto)
				{
					var tapGestureRecognizer = new TapGestureRecognizer();
					tapGestureRecognizer.Tapped += (s, ee) =>
					{
						// The event fires before PowerMode is set, so handlers receive the new
						// mode as an argument while the PowerMode property still holds the old
						// one. Each handler closes the popup that its lambda captured.
						OnPowerModeChanged?.Invoke(ModeEnum.Auto);
						PowerMode = ModeEnum.Auto;
						popup.IsOpen = false;
					};

					var ImageAuto = new SvgCachedImage() { Source = "resource://alraBex.Resources.svg_icons.button_auto.svg", WidthRequest = 120 };
					ImageAuto.GestureRecognizers.Add(tapGestureRecognizer);
					stackMenu.Children.Add(ImageAuto);
				}
				if (PowerMode != ModeEnum.PV)
				{
					var tapGestureRecognizer = new TapGestureRecognizer();
					tapGestureRecognizer.Tapped += (s, ee) =>
					{
						OnPowerModeChanged?.Invoke(ModeEnum.PV);
						PowerMode = ModeEnum.PV;
						popup.IsOpen = false;
					};

					var ImagePV = new SvgCachedImage() { Source = "resource://alraBex.Resources.svg_icons.button_pv.svg", WidthRequest = 120 };
					ImagePV.GestureRecognizers.Add(tapGestureRecognizer);
					stackMenu.Children.Add(ImagePV);
				}
				if (PowerMode != ModeEnum.AC)
				{
					var tapGestureRecognizer = new TapGestureRecognizer();
					tapGestureRecognizer.Tapped += (s, ee) =>
					{
						OnPowerModeChanged?.Invoke(ModeEnum.AC);
						PowerMode = ModeEnum.AC;
						popup.IsOpen = false;
					};
					var ImageAC = new SvgCachedImage() { Source = "resource://alraBex.Resources.svg_icons.button_ac.svg", WidthRequest = 120 };
					ImageAC.GestureRecognizers.Add(tapGestureRecognizer);
					stackMenu.Children.Add(ImageAC);
					
				}
				if (PowerMode != ModeEnum.Off)
				{
					var tapGestureRecognizer = new TapGestureRecognizer();
					tapGestureRecognizer.Tapped += (s, ee) =>
					{
						OnPowerModeChanged?.Invoke(ModeEnum.Off);
						PowerMode = ModeEnum.Off;
						popup.IsOpen = false;
					};
					var ImageOff = new SvgCachedImage() { Source = "resource://alraBex.Resources.svg_icons.button_off.svg", WidthRequest = 120 };
					ImageOff.GestureRecognizers.Add(tapGestureRecognizer);
					stackMenu.Children.Add(ImageOff);

				}
				return stackMenu;
			});

			popup.PopupView.ContentTemplate = popupContent;
			popup.PopupView.ShowFooter = false;
			popup.PopupView.ShowCloseButton = false;
			popup.PopupView.BackgroundColor = Color.FromHex("#ececed");

			// The header is a centred bold label whose text comes from the "Mode" resource key and
			// whose background uses the AlertHeaderColor resource.
			DataTemplate headerTemplate = new DataTemplate(() => {

				Label lblHeader = new Label();
				lblHeader.Text = ResourceHelper.GetText("Mode");
				lblHeader.FontAttributes = FontAttributes.Bold;
				lblHeader.BackgroundColor = ColorResource.Get("AlertHeaderColor");
				lblHeader.TextColor = Color.White;
				lblHeader.FontSize = 22;
				lblHeader.HorizontalTextAlignment = TextAlignment.Center;
				lblHeader.VerticalTextAlignment = TextAlignment.Center;
				return lblHeader;
			});

			popup.PopupView.HeaderTemplate = headerTemplate;
		
			popup.PopupView.PopupStyle.BorderThickness = 0;
			// Fixed height regardless of how many buttons, three at most, the menu holds.
			popup.PopupView.HeightRequest = 450;

			return popup;
		}
		/// <summary>
		/// Returns an upper-case suffix for English, Bulgarian or Romanian and an empty string for
		/// any other language. For example, a "ro-RO" culture gives "_RO" and "de-DE" gives "".
		/// </summary>
		string localizeSuffix()
		{
			string suffix = "";
			string languageCode = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
			switch (languageCode)
			{
				case "en":
				case "bg":
				case "ro":
					suffix = "_" + languageCode.ToUpper();
					break;
				default:
					break;
			}
			return suffix;
		}
		private void Handle_Opening(object sender, CancelEventArgs e)
		{
		}
		public string CurrentTemperature
		{
			get { return (string)GetValue(CurrentTemperatureProperty); }
			set { SetValue(CurrentTemperatureProperty, value); }
		}
		public OpModeEnum OperationMode
		{
			get { return (OpModeEnum)GetValue(OperationModeProperty); }
			set { SetValue(OperationModeProperty, value); }
		}
		public int PowerIn
		{
			get { return (int)GetValue(PowerInProperty); }
			set { SetValue(PowerInProperty, value); }
		}
		public ModeEnum PowerMode
		{
			get { return (ModeEnum)GetValue(PowerModeProperty); }
			set { SetValue(PowerModeProperty, value); }
		}
		public bool TempReached
		{
			get { return (bool)GetValue(TempReachedProperty); }
			set { SetValue(TempReachedProperty, value); }
		}
		public bool ThermostatOff
		{
			get { return (bool)GetValue(ThermostatOffProperty); }
			set { SetValue(ThermostatOffProperty, value); }
		}
		/// <summary>
		/// Every property change on the view passes through here, including those raised by the
		/// base class. Names that match none of the six bindable properties fall through all
		/// branches.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Evaluated on every change, but only the OperationMode branch uses it.
			var boilerOff = OperationMode == OpModeEnum.Off;

			if (propertyName == CurrentTemperatureProperty.PropertyName)
			{
				// An empty or null temperature shows two spaces rather than nothing. Otherwise a
				// degree sign is appended, so "55" becomes "55˚".
				lblCurrentTemp.Text = String.IsNullOrEmpty(CurrentTemperature) ? "  " : CurrentTemperature + "˚";
			}
			else if (propertyName == OperationModeProperty.PropertyName)
			{
				lblOperationMode.Text = boilerOff ? "" : ResourceHelper.GetText(OperationMode.ToString());
				// The icon path is built from the lower-cased enum name, so each OpModeEnum value
				// needs a matching embedded svg.
				imgOperationMode.Source = "resource://alraBex.Resources.svg_icons." + OperationMode.ToString().ToLower() + ".svg";
				// Power visibility depends on OperationMode too, so it is refreshed here as well
				// as in the power-related branch below.
				UpdatePower();
			}
			else if (propertyName == PowerModeProperty.PropertyName)
			{
				// Same naming rule as the popup buttons: each ModeEnum value maps to a
				// button_<name>.svg resource.
				string power = PowerMode.ToString().ToLower();
				imgPowerMode.Source = "resource://alraBex.Resources.svg_icons.button_" + power + ".svg";
			}
			else if (propertyName == PowerInProperty.PropertyName || propertyName == TempReachedProperty.PropertyName
				|| propertyName == ThermostatOffProperty.PropertyName)
			{
				UpdatePower();
			}
		}
		/// <summary>
		/// The three status lines are shown by priority: the power reading first, then "temperature
		/// reached", then "thermostat off". For example, PowerIn 0, TempReached false and
		/// ThermostatOff true hide the reading and show only the thermostat label.
		/// </summary>
		protected void UpdatePower()
		{
			// The reading is also hidden whenever the boiler is Off, even with a positive PowerIn,
			// and the watt unit label is hidden with it.
			var hidePowerIn = PowerIn <= 0 || OperationMode == OpModeEnum.Off;
			lblPowerIn.Text = hidePowerIn ? "" : PowerIn.ToString();
			lblPowerInW.IsVisible = !hidePowerIn;
			lblTempReached.IsVisible = TempReached && hidePowerIn;
			lblThermostatOff.IsVisible = ThermostatOff && !TempReached && hidePowerIn;
		}
	}
}
