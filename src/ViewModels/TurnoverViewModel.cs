/*
 * Holds one dated turnover entry with its achieved and forecast amounts and their sum.
 */
using System;
using Prism.Mvvm;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class TurnoverViewModel : BindableBase
    {
        public DateTime Date { get; set; }

        private double done;
        public double Done
        {
            get { return done; }
            set { SetProperty(ref done, value); RaisePropertyChanged("Total"); }
        }

        private double forecast;
        public double Forecast
        {
            get { return forecast; }
            set { SetProperty(ref forecast, value); RaisePropertyChanged("Total"); }
        }

        private double earnings;
        public double Earnings
        {
            get { return earnings; }
            set { SetProperty(ref earnings, value); }
        }

        /// <summary>
        /// Computed on each read and raised by the Done and Forecast setters: Done 1200 and
        /// Forecast 300 give 1500. Earnings does not affect it.
        /// </summary>
        public double Total => Done + Forecast;
    }
}
