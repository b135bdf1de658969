/*
 * Turns an integer period code into a start date and an exclusive end date, reading the code
 * either as a year and month or as a whole year.
 */
using System;

namespace Victoria.DelegateApp.Portable.Models
{
    public class PeriodInfo
    {
        public int Period { get; private set; }
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }

        public PeriodInfo(int period)
        {
            this.Period = period;

            // Codes above 3000 are read as year times 100 plus month: 202405 splits into year 2024
            // and month 5 and spans one month. Smaller codes are a plain year spanning twelve
            // months. A month part outside 1 to 12 makes the DateTime constructor throw.
            if (period > 3000)
            {
                int year = period / 100;
                int month = period - year * 100;

                this.StartDate = new DateTime(year, month, 1);
                this.EndDate = this.StartDate.AddMonths(1);
            }
            else
            {
                this.StartDate = new DateTime(period, 1, 1);
                this.EndDate = this.StartDate.AddYears(1);
            }
        }
    }
}
