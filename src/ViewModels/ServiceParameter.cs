/*
 * Models one configurable device parameter for binding. The device stores a raw integer Value, and
 * the view shows it multiplied by step, formatted according to type, or replaced by an option
 * label or "Off". Numeric edits go through AdjustedNumericValue, which converts between the scaled
 * number and Value, and each change to Value raises the display properties that depend on it.
 * ServiceParameterEnum holds the named options of enumeration parameters. They reach a parameter
 * through ParameterEnums, which is excluded from JSON and must be filled before DisplayValue or
 * SelectedParameterEnum of an enumeration parameter is read.
 */
using System;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using System.Collections.ObjectModel;
using alraBex.Helpers;
using System.Linq;
using System.ComponentModel;
using Xamarin.Forms.Internals;
using System.Runtime.CompilerServices;

namespace alraBex.ViewModels
{
    public class ServiceParameter : INotifyPropertyChanged
    {
        /// <summary>
        /// In this class only enumeration and time15Min change how the value text is formatted, and
        /// only enable switches the row to a checkbox.
        /// </summary>
        public enum TypeEnum
        {
            unknown = 0,
            hour = 1,
            hourHalf = 2,
            minute = 3,
            second = 4,
            secondSchneck = 5,
            rpm = 6,
            percent = 7,
            tempC = 8,
            tempHalfC = 9,
            tempDoubleC = 10,
            amper = 11,
            slider = 12,
            enumeration = 13,
            enable = 14,
            usage = 15,
            ratio = 16,
            flowGram = 17,
            kGram = 18,
            energyKGram = 19,
            powerWatt = 100,
            powerKWattDec = 101,
            time15Min = 102,
            tariff = 103,
            deleted = 222,
            category = 255,
        }

        /// <summary>
        /// Raw integer as stored by the device; the displayed number is this multiplied by step.
        /// </summary>
        int _value;

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int    confIdx { get; set; }
        public int    fwVersion { get; set; }
        public string label { get; set; }
        public string labelEN { get; set; }
        public TypeEnum type { get; set; } 
        public int    size { get; set; }
        public int?   minLimit { get; set; }
        public int?   maxLimit { get; set; }
        public double displayMinLimit { get; set; }
        public double displayMaxLimit { get; set; }
        public bool?  zeroOff { get; set; }
        public float  order { get; set; }
        public int    categoryId { get; set; }
        public bool   isCategory { get { return categoryId == 255; } }
        
        public double step { get; set; }
        public string suffix { get; set; }

        public string CategoryName { get; set; }
        public string CategoryKey { get; set; }

        /// <summary>
        /// Joins suffix without a space and even when the value shows "Off", unlike
        /// DisplayValueForSuffix.
        /// </summary>
        public string LogLabel { get { return CategoryName + "/" + label + ": " + DisplayValue + suffix; } }

        /// <summary>
        /// The setter also raises DisplayValue and CheckBoxIconName, because both are computed from
        /// Value and have no setters.
        /// </summary>
        public int Value {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("DisplayValue");
                NotifyPropertyChanged("CheckBoxIconName");
            }
        }

        /// <summary>
        /// Example: step 0.5 and val 7 give 3.5.
        /// </summary>
        public double AdjustedNumericValueFor(int val) => (step * val); 

        public double AdjustedNumericValue
        {
            get
            {
                return AdjustedNumericValueFor(Value);
            }
            set
            {
                // Converts back to device units; step must be non-zero. Convert.ToInt32 rounds to
                // the nearest integer and halves go to even, so 1.25 with step 0.5 gives 2.5,
                // which becomes 2.
                Value = Convert.ToInt32(value / step);
                NotifyPropertyChanged("AdjustedNumericValue");
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("DisplayValue");
                NotifyPropertyChanged("CheckBoxIconName");
            }
        }

        /// <summary>
        /// A null or false zeroOff never counts as off; only a scaled value of exactly 0 does.
        /// </summary>
        public bool IsOffValue(int val) => zeroOff.HasValue && zeroOff.Value && AdjustedNumericValueFor(val)==0;            


        public string SuffixVal => IsOffValue(Value) ? "" : suffix;
            

        public string DisplayValueFor(int val)
        {
            var v = AdjustedNumericValueFor(val);
            if (type == TypeEnum.enumeration)
            {
                // Returns null when no option's value matches, so the label is blank.
                return ParameterEnums.Where(p => p.value == val).FirstOrDefault()?.label;                
            }
            else if (IsOffValue(val))
            {                
                return "Off";
            }
            else
            {
                if (type == TypeEnum.time15Min)
                {
                    // The scaled value is split by 60, so 135 is shown as "02:15".
                    return string.Format("{0:00}:{1:00}", ((int)v / 60), (v % 60));
                }
                else
                {
                    // Format value based on step (number of a decimum trailing places)
                    string format = string.Format("{{0:N{0}}}", MaxDecimals);
                    return string.Format(format, v);
                }            
            }
        }

        public string DisplayValueForSuffix(int val) 
        {            
            return DisplayValueFor (val) + (IsOffValue(val)?"":" " + suffix); 
        }

        public string DisplayValue => DisplayValueFor(Value);
        

        public int MaxDecimals
        {
            get
            {                                
                // Counts the characters after the integer part of step. For example, step 0.25
                // gives "0.25" (length 4) minus "0" (length 1), which is 3, so 2 decimals are
                // shown; step 1 gives 0.
                var trailingDigits = ((decimal)step).ToString().Length - Decimal.Truncate((decimal)step).ToString().Length;                

                return trailingDigits > 0 ? trailingDigits - 1 : 0; // Because we need a decimal point anyway so to contain N decimal digits we need N+1 chars                    
            }
        }


        public string DeviceId { get; set; }


        [JsonIgnore]
        public ObservableCollection<ServiceParameterEnum> ParameterEnums { get; set; }

        /// <summary>
        /// Returns the raw Value unchanged, not a position looked up in ParameterEnums.
        /// </summary>
        public int SelectedParameterEnumIndex
        {
            get
            {              
              return Value; // parameters will have no one-off values 
            }

            set
            {
                Value = value;
                NotifyPropertyChanged("SelectedParameterEnumIndex");
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("DisplayValue");
            }
        }
        /// <summary>
        /// This is the proper way to retrieve or set the selected enum item - there is a bug in Syncfusion, which does not provide notification when changing value in the combo box
        /// So the workaround is to use SelectedParameterEnumIndex instead. However this setter is still used to refresh some UI stuff
        /// </summary>
        public ServiceParameterEnum SelectedParameterEnum
        {
            get
            {                            
                // Returns null when no option matches Value.
                return ParameterEnums.Where(p => p.value == Value).FirstOrDefault();
            }

            set
            {                                                                
                NotifyPropertyChanged("SelectedParameterEnum");
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("DisplayValue");
            }
        }

        public bool DisplayAsText => type != TypeEnum.enable;
        public bool DisplayAsCheckBox => type == TypeEnum.enable;
        /// <summary>
        /// Any non-zero Value shows as checked.
        /// </summary>
        public string CheckBoxIconName => Value == 0 ? "resource://alraBex.Resources.svg_icons.checkbox_unchecked.svg" : "resource://alraBex.Resources.svg_icons.checkbox_checked.svg";
    }

    /// <summary>
    /// One named choice for an enumeration parameter. It is linked to a parameter by confIdx, and
    /// its value is compared with the parameter's Value.
    /// </summary>
    public class ServiceParameterEnum
    {
        public string label { get; set; }
        public int value { get; set; }
        public int confIdx { get; set; }
        public int fwVersion { get; set; }
    }
}
