/*
 * Models one weekly heating program as four time and temperature slots kept in start-time order,
 * seven weekday toggles and an enabled checkbox, all exposed as flat bindable properties. Each
 * TimeN setter writes into a slot, re-sorts the array so unused midnight slots move to the end,
 * and then re-announces every slot-derived property, because after sorting index N may hold a
 * different entry. Temperature setters announce only their own slot. Display strings, colors and
 * enabled flags are read from the WeeklyProgramValue entries rather than stored here.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using alraBex.Helpers;

namespace alraBex.ViewModels
{
    public class WeeklyProgram : INotifyPropertyChanged
    {
        private bool _isEnabled;

        /// <summary>
        /// Embedded resource paths for the two checkbox icons, shared by IsEnabledImage and the
        /// seven weekday images.
        /// </summary>
        private const string CheckboxONsvg = "resource://alraBex.Resources.svg_icons.checkbox_checked.svg";
        private const string CheckboxOFFsvg = "resource://alraBex.Resources.svg_icons.checkbox_unchecked.svg";

        /// <summary>
        /// Four slots, addressed by index 0 to 3 through the Time, Temperature, ColorBackground and
        /// IsTemp properties. The constructor overwrites their default values.
        /// </summary>
        private WeeklyProgramValue[] _weeklyProgramValues = new WeeklyProgramValue[]
            {
                new WeeklyProgramValue(),
                new WeeklyProgramValue(),
                new WeeklyProgramValue(),
                new WeeklyProgramValue()
            };

        /// <summary>
        /// Property names of the weekday image getters in Monday-to-Sunday order, so ToggleWeekday
        /// can raise the change for the matching image by index.
        /// </summary>
        public string[] WeekDayImages = new string[7] { "IsMoSelectedImage", "IsTuSelectedImage", "IsWeSelectedImage", "IsThSelectedImage", "IsFrSelectedImage", "IsSaSelectedImage", "IsSuSelectedImage" };

        /// <summary>
        /// Each Time assignment sorts the slots. Starting from all-midnight slots and setting
        /// 07:30, 10:30, 16:30 and 22:00 in ascending order leaves slot N holding TimeN, so the
        /// temperatures that follow land on the intended slots. WeekDayEnables is not assigned here
        /// and must be set before any weekday image or toggle is used.
        /// </summary>
        public WeeklyProgram()
        {
            Time1 = new DateTime(2000, 1, 1, 7, 30, 0);
            Time2 = new DateTime(2000, 1, 1, 10, 30, 0);
            Time3 = new DateTime(2000, 1, 1, 16, 30, 0);
            Time4 = new DateTime(2000, 1, 1, 22, 0, 0);

            Temperature1 = 23.5;
            Temperature2 = 18;
            Temperature3 = 25;
            Temperature4 = 15.5;
        }

        /// <summary>
        /// Orders slots by WeeklyProgramValue.CompareTo: used slots by time of day, midnight slots
        /// last. Array.Sort is not stable, so two entries with equal times may trade places.
        /// </summary>
        public void SortValues()
        {
            Array.Sort(_weeklyProgramValues);
        }

        /// <summary>
        /// Re-raises every slot-derived property, because a sort can move any entry to any index.
        /// Number, IsEnabled and the weekday images are not included.
        /// </summary>
        public void NotifyAllChanged()
        {
            NotifyPropertyChanged(nameof(DisplayAddButton));

            NotifyPropertyChanged(nameof(IsTemp1Enabled));
            NotifyPropertyChanged(nameof(IsTemp2Enabled));
            NotifyPropertyChanged(nameof(IsTemp3Enabled));
            NotifyPropertyChanged(nameof(IsTemp4Enabled));

            NotifyPropertyChanged(nameof(Temperature1));
            NotifyPropertyChanged(nameof(Temperature2));
            NotifyPropertyChanged(nameof(Temperature3));
            NotifyPropertyChanged(nameof(Temperature4));

            NotifyPropertyChanged(nameof(Temperature1Str));
            NotifyPropertyChanged(nameof(Temperature2Str));
            NotifyPropertyChanged(nameof(Temperature3Str));
            NotifyPropertyChanged(nameof(Temperature4Str));

            NotifyPropertyChanged(nameof(Time1));
            NotifyPropertyChanged(nameof(Time2));
            NotifyPropertyChanged(nameof(Time3));
            NotifyPropertyChanged(nameof(Time4));

            NotifyPropertyChanged(nameof(ColorBackground1));
            NotifyPropertyChanged(nameof(ColorBackground2));
            NotifyPropertyChanged(nameof(ColorBackground3));
            NotifyPropertyChanged(nameof(ColorBackground4));
        }

        // WEEKLY PROGRAM PARAMS
        public int Number { get; set; }
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Only IsEnabledImage is announced, not IsEnabled itself.
                _isEnabled = value;
                NotifyPropertyChanged(nameof(IsEnabledImage));
            }
        }
        public string IsEnabledImage { get => IsEnabled? CheckboxONsvg : CheckboxOFFsvg; }

        public double Temperature1
        {
            get => _weeklyProgramValues[0].Temp;
            set
            {
                // Writing Temp also notifies listeners of the WeeklyProgramValue. No re-sort is
                // needed, since order depends only on the times.
                _weeklyProgramValues[0].Temp = value;
                NotifyPropertyChanged(nameof(Temperature1));
                NotifyPropertyChanged(nameof(ColorBackground1));
                NotifyPropertyChanged(nameof(Temperature1Str));
            }
        }

        public double Temperature2
        {
            get => _weeklyProgramValues[1].Temp;
            set
            {
                // Goes through the WeeklyProgramValues property, which returns the same array as
                // _weeklyProgramValues.
                WeeklyProgramValues[1].Temp = value;
                NotifyPropertyChanged(nameof(Temperature2));
                NotifyPropertyChanged(nameof(ColorBackground2));
                NotifyPropertyChanged(nameof(Temperature2Str));
            }
        }

        public double Temperature3
        {
            get => _weeklyProgramValues[2].Temp;
            set
            {
                WeeklyProgramValues[2].Temp = value;
                NotifyPropertyChanged(nameof(Temperature3));
                NotifyPropertyChanged(nameof(ColorBackground3));
                NotifyPropertyChanged(nameof(Temperature3Str));
            }
        }

        public double Temperature4
        {
            get => _weeklyProgramValues[3].Temp;
            set
            {
                WeeklyProgramValues[3].Temp = value;
                NotifyPropertyChanged(nameof(Temperature4));
                NotifyPropertyChanged(nameof(ColorBackground4));
                NotifyPropertyChanged(nameof(Temperature4Str));
            }
        }
        /// <summary>
        /// A Temp of exactly 0 means the slot is off and shows "OFF". Otherwise the value is shown
        /// with one decimal in the current culture plus a degree sign, for example 23.5 gives
        /// "23.5º".
        /// </summary>
        private string TempToStr(int i)
        {
            return _weeklyProgramValues[i].Temp == 0 ? "OFF" : _weeklyProgramValues[i].Temp.ToString("F1") + "º";
        }
        public string Temperature1Str
        {
            get => TempToStr(0);
        }

        public string Temperature2Str
        {
            get => TempToStr(1);
        }

        public string Temperature3Str
        {
            get => TempToStr(2);
        }

        public string Temperature4Str
        {
            get => TempToStr(3);
        }

        /// <summary>
        /// The colors are computed by each WeeklyProgramValue from its temperature, so they change
        /// whenever a Temperature setter runs.
        /// </summary>
        public Color ColorBackground1 { get => _weeklyProgramValues[0].ColorBackground;  }
        public Color ColorBackground2 { get => _weeklyProgramValues[1].ColorBackground;  }
        public Color ColorBackground3 { get => _weeklyProgramValues[2].ColorBackground;  }
        public Color ColorBackground4 { get => _weeklyProgramValues[3].ColorBackground;  }

        public DateTime Time1
        {
            get => _weeklyProgramValues[0].StartTime;
            // After sorting, the edited entry may sit at another index. With slots at 07:30,
            // 10:30, 16:30 and 22:00, setting Time1 to 12:00 moves that entry to index 1, so Time1
            // then reads 10:30. That is why every property is re-announced.
            set
            {
                _weeklyProgramValues[0].StartTime = value;
                SortValues();
                NotifyAllChanged();
            }
        }

        public DateTime Time2
        {
            get => _weeklyProgramValues[1].StartTime;
            set
            {
                _weeklyProgramValues[1].StartTime = value;
                SortValues();
                NotifyAllChanged();
            }
        }

        public DateTime Time3
        {
            get => _weeklyProgramValues[2].StartTime;
            set
            {
                _weeklyProgramValues[2].StartTime = value;
                SortValues();
                NotifyAllChanged();
            }
        }

        public DateTime Time4
        {
            get => _weeklyProgramValues[3].StartTime;
            set
            {
                // Setting a time to midnight marks the slot unused and sorts it behind the used
                // ones.
                _weeklyProgramValues[3].StartTime = value; 
                SortValues();
                NotifyAllChanged();
            }
        }

        /// <summary>
        /// A slot counts as enabled when its start time of day is not exactly 00:00:00; the date
        /// part is ignored.
        /// </summary>
        public bool IsTemp1Enabled { get => WeeklyProgramValues[0].StartTime.TimeOfDay != TimeSpan.FromSeconds(0); }
        public bool IsTemp2Enabled { get => WeeklyProgramValues[1].StartTime.TimeOfDay != TimeSpan.FromSeconds(0); }
        public bool IsTemp3Enabled { get => WeeklyProgramValues[2].StartTime.TimeOfDay != TimeSpan.FromSeconds(0); }
        public bool IsTemp4Enabled { get => WeeklyProgramValues[3].StartTime.TimeOfDay != TimeSpan.FromSeconds(0); }

        /// <summary>
        /// Because unused slots sort last, a free last slot means at least one of the four slots is
        /// still available.
        /// </summary>
        public bool DisplayAddButton { get => WeeklyProgramValues[3].StartTime.TimeOfDay == TimeSpan.FromSeconds(0); }

        // Date WEEKDAY enable checkboxes

        public bool[] WeekDayEnables { get; set; }

        /// <summary>
        /// Index 0 is Monday and 6 is Sunday. Any other index throws, because it is out of range
        /// for both arrays.
        /// </summary>
        public void ToggleWeekday(int index)
        {
            WeekDayEnables[index] = !WeekDayEnables[index];
            NotifyPropertyChanged(WeekDayImages[index]);
        }

        private string ImageSelected(int index) => WeekDayEnables[index]? CheckboxONsvg : CheckboxOFFsvg;

        public string IsMoSelectedImage { get => ImageSelected(0); }
        public string IsTuSelectedImage { get => ImageSelected(1); }
        public string IsWeSelectedImage { get => ImageSelected(2); }
        public string IsThSelectedImage { get => ImageSelected(3); }
        public string IsFrSelectedImage { get => ImageSelected(4); }
        public string IsSaSelectedImage { get => ImageSelected(5); }
        public string IsSuSelectedImage { get => ImageSelected(6); }



        /// <summary>
        /// Replacing the array neither sorts it nor raises any change. It must hold at least four
        /// entries, because the slot properties index 0 to 3.
        /// </summary>
        public WeeklyProgramValue[] WeeklyProgramValues { get => _weeklyProgramValues; set => _weeklyProgramValues = value; }

        public string DeviceId { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
