/*
 * A single slot of a weekly program: a start time and a target temperature, where 0 means off. Its
 * background color moves from blue at 15º or below to red at 25º or above. IsOn switches the slot
 * off by saving the current temperature and zeroing it, and back on by restoring the saved value.
 * CompareTo orders slots by time of day, with midnight entries placed last.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Helpers;

namespace alraBex.ViewModels
{
    public class WeeklyProgramValue : INotifyPropertyChanged, IComparable<WeeklyProgramValue>
    {
        private DateTime _startTime;
        private double _temperature;

        /// <summary>
        /// This is the temperature restored when IsOn becomes true; 24 is used until another value
        /// is saved.
        /// </summary>
        private double _originalTemperature = 24;

        public WeeklyProgramValue()
        {

        }

        /// <summary>
        /// When canBeRemoved is false, Temp is forced to 24 whatever temp says. The remembered
        /// value is temp unless temp is 0. For example, (08:00, 0, true) gives Temp 0 (off) with 24
        /// kept for restoring.
        /// </summary>
        public WeeklyProgramValue(DateTime time, double temp, bool canBeRemoved)
        {
            StartTime = time;
            IsRemoveVisible = canBeRemoved;
            Temp = IsRemoveVisible ? temp : 24;
            _originalTemperature = temp != 0 ? temp : 24;
        }

        public DateTime StartTime
        {
            get => _startTime;
            set
            {
                _startTime = value;
                NotifyPropertyChanged(nameof(StartTime));
            }
        }


        public double Temp
        {
            get => _temperature;
            set
            {
                _temperature = value;
                NotifyPropertyChanged(nameof(Temp));
                // ColorBackground is derived from Temp, so it is announced with every temperature
                // change.
                NotifyPropertyChanged(nameof(ColorBackground));
            }
        }

        public bool IsRemoveVisible { get; set; }

        public Color ColorBackground {

            get
            {
                // An off slot is drawn semi-transparent gray instead of on the color scale.
                if (Temp == 0)
                {
                    return Color.Gray.MultiplyAlpha(0.6);
                }

                // Temp is clamped to 15 to 25 and scaled to 0 to 1, so anything below 15
                // (including negatives) gets the coolest color. For 20 the scale value is 0.5,
                // giving r = 10 + 0.5·240 = 130, g = 130 − 0.5·120 = 70 and b = 210 − 0.5·200 =
                // 110, each truncated to an int.
                double interval = Math.Max( Math.Min(Temp, 25), 15) - 15;
                interval /= 10;

                int r = (int)(10 + interval * (250 - 10));
                int g = (int)( 130 + interval * (10 - 130));
                int b = (int)( 210 + interval * (10 - 210));

                return Color.FromRgb(r, g, b);
            }
        }

        public bool IsOn
        {
            get => _temperature != 0;
            set
            {
                // The fields are written directly, bypassing the Temp setter, so every dependent
                // notification is raised here by hand.
                if (!value)
                {
                    _originalTemperature = _temperature;
                    _temperature = 0;
                }
                else
                {
                    _temperature = _originalTemperature;
                }
                NotifyPropertyChanged(nameof(IsOn));
                NotifyPropertyChanged(nameof(Temp));
                NotifyPropertyChanged(nameof(ColorBackground));

                NotifyPropertyChanged(nameof(IsOff));
            }
        }

        public bool IsOff { get => !IsOn; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Midnight means an unused slot and sorts after every used one. Two midnight entries
        /// compare equal.
        /// </summary>
        public int CompareTo(WeeklyProgramValue other)
        {
            // A null entry sorts before any entry.
            if(other == null)
            {
                return 1;
            }

            // For example, comparing 07:30 with a midnight entry gives −1, and comparing a
            // midnight entry with 07:30 gives 1, so used slots come first.
            if (other.StartTime.TimeOfDay == TimeSpan.FromSeconds(0))
            {
                return StartTime.TimeOfDay == TimeSpan.FromSeconds(0) ? 0 : -1;
            }

            if (StartTime.TimeOfDay == TimeSpan.FromSeconds(0))
            {
                return 1;
            }

            // Both slots are used, so the result is plain time-of-day order with the date part
            // ignored.
            return StartTime.TimeOfDay.CompareTo(other.StartTime.TimeOfDay);
        }
    }
}
