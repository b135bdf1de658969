/*
 * Holds progress on one challenge target as the target value, the amount done and the forecast.
 */
using System;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class ChallengeResultData
    {
        public ChallengeTargetType Type { get; set; }
        public double Target { get; set; }
        public double Done { get; set; }
        public double Forecast { get; set; }
        /// <summary>
        /// Computed on every read, for example Done 40 plus Forecast 15 gives 55.
        /// </summary>
        public double Total { get { return this.Done + this.Forecast; } }
    }
}
