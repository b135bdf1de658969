/*
 * Carries the dashboard figures of one delegate type for a period, as listed in
 * DashboardDataResponse.Data. Amounts are doubles, counts and points are ints, and the next
 * challenge is a short id. It holds no logic, so any figure missing from the data keeps zero or
 * false.
 */
using Victoria.DelegateApp.Portable.Infrastructure.Enums;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class DashboardDataDto
    {
        public DelegateType DelegateType { get; set; }
        public bool IsPast { get; set; }

        public double Turnover { get; set; }
        public double Forecast { get; set; }
        public double Earnings { get; set; }
        public double TurnoverChallenge { get; set; }
        public double ForecastChallenge { get; set; }
        public double DemoTurnoverAverage { get; set; }

        /// <summary>
        /// The next-challenge fields sit beside IsNextChallengeMotivationVisible; nothing here
        /// clears them when that flag is false.
        /// </summary>
        public bool IsNextChallengeMotivationVisible { get; set; }
        public short NextChallengeId { get; set; }
        public double EarningsWithForecast { get; set; }
        public double EarningsOnNextChallenge { get; set; }
        public int DemosNeededForNextChallenge { get; set; }

        public double TurnoverCumulated { get; set; }
        public double EarningsCumulated { get; set; }
        public double VipCumulated { get; set; }
        public double TurnoverCumulatedAsDelegate { get; set; }
        public int SunPoints { get; set; }
        public int SamplePoints { get; set; }
        public int DrageePoints { get; set; }
        public int StarPoints { get; set; }
        public int GodDaughterCount { get; set; }
        public int DelegatesCount { get; set; }
    }
}
