/*
 * Turns a log's KGs readings for one date into chart points for binding. GetChartDataPoints walks
 * the array in order, labels each point by its position, and copies the log's date onto every
 * point. The point classes only carry the values that a chart series binds to.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using alraBex.Helpers;

namespace alraBex.ViewModels
{
    public class SollaVioLog : INotifyPropertyChanged
    {
        public enum TypeEnum
        {
            Day,
            Month,
        }

        public SollaVioLog()
        {
        }

        public System.DateTime date { get; set; }
        public decimal[] KGs { get; set; }
        /// <summary>
        /// Max throws on an empty KGs array and fails on a null one, so read this only after KGs
        /// has been filled.
        /// </summary>
        public decimal MaxEnergy { get { return KGs.Max(); } }


        /// <param name="type"> Type of chart (day - 24 values or month - 1 to 31 each day of month *NOT USED*) </param>
        public IList<UsageChartDataPointSollaVio> GetChartDataPoints(TypeEnum type)
        {
            // For a month the count is the days in the date's month, capped by the array length.
            // For example, a 30-day month with 31 values gives 30 points, and a 31-day month with
            // 28 values gives 28.
            int len = type == TypeEnum.Month ? System.DateTime.DaysInMonth(date.Year, date.Month) : KGs.Length; // No. of day of month or No of hours of day
            len = System.Math.Min(len, KGs.Length);

            // With this offset, month labels run from 1 and day labels from 0, so index 0 is
            // labelled "1" for a month and "0" for a day.
            int prefixPoint = type == TypeEnum.Month ? 1 : 0; // Some+1 when month for days of month as we do not have day 0

            var datapoints = new List<UsageChartDataPointSollaVio>();

            for (int i = 0; i < len; i++)
            {
                // Every point gets the log's own date; only XValue tells the points apart.
                datapoints.Add(new UsageChartDataPointSollaVio() { Fuel = KGs[i], Date = date, XValue = (i + prefixPoint).ToString() });
            }

            return datapoints;
        }

        public void NotifyAllChanged()
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class UsageChartDataPoint : INotifyPropertyChanged
    {
        public System.DateTime Date { get; set; }
        public string XValue { get; set; }

        public decimal PV { get; set; }
        public decimal AC { get; set; }
        public double Temp { get; set; }

        public void NotifyAllChanged()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class UsageChartDataPointSollaVio : INotifyPropertyChanged
    {
        public System.DateTime Date { get; set; }
        public string XValue { get; set; }

        public decimal Fuel { get; set; }

        public void NotifyAllChanged()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
