/*
 * Holds one period of energy readings as parallel PV, AC and temperature arrays anchored at a
 * date. It turns them into chart points whose X labels are hours, days of the month or month
 * names, depending on the period type. MaxEnergy gives the largest single value across the PV and
 * AC arrays.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using alraBex.Services;
using alraBex.Helpers;


namespace alraBex.ViewModels
{
    public class VolticLog : INotifyPropertyChanged
    {
        public enum TypeEnum
        {
            Day,
            Month,
            Year
        }

        public VolticLog()
        {
        }

        public DateTime date { get; set; }
        public decimal[] PVs { get; set; }
        public decimal[] ACs { get; set; }
        public double[] Temps { get; set; }
        public decimal MaxEnergy
        {
            // PVs and ACs must both be non-null and non-empty, because Max throws on an empty
            // sequence.
            get => Math.Max(PVs.Max(), ACs.Max());
        }

        public IList<UsageChartDataPoint> GetChartDataPoints(TypeEnum type)
        {
            // For Month the count is the number of days in the month of date, for example 30 for
            // April, capped by PVs.Length. Day and Year use PVs.Length directly. ACs and a
            // non-null Temps are read with the same index, so they must be at least that long.
            int length = type == TypeEnum.Month ? DateTime.DaysInMonth(date.Year, date.Month) : PVs.Length;
            length = Math.Min(length, PVs.Length);

            List<UsageChartDataPoint> points = new List<UsageChartDataPoint>();

            for (int i = 0; i < length; i++)
            {
                // A null Temps array or a stored temperature of exactly 0 becomes NaN rather than
                // zero. For Year, index i is turned into the abbreviated name of month i+1 in the
                // current culture through a fixed day in 2000. Month labels count days from 1, and
                // Day labels count hours from 0.
                points.Add(new UsageChartDataPoint
                {
                    AC = ACs[i],
                    PV = PVs[i],
                    Date = date,
                    Temp = Temps == null? double.NaN : Temps[i]==0? double.NaN : Temps[i],
                    XValue = (type == TypeEnum.Year) ? DateTime.ParseExact("01/" + (i + 1).ToString("D2") + "/2000", "dd/MM/yyyy", CultureInfo.InvariantCulture).ToString("MMM") // Month
                                                    : (type == TypeEnum.Month) ? (i + 1).ToString() // Day
                                                                               : i.ToString() // Hour
                });
            }

            return points;
        }

        // helpers
        public void NotifyAllChanged()
        {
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
