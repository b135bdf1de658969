/*
 * Presents one challenge built from a VicDataDto: its target, achieved turnover, forecast, dates
 * and status, plus localized name and summary text. Computed properties derive the remaining
 * amount, capped progress values and remaining days from these inputs. The Target, Forecast,
 * Turnover and Status setters raise the dependent computed properties so bound views re-read them.
 */
using Prism.Mvvm;
using System;
using Victoria.DelegateApp.Portable.Dtos;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Interfaces;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class VicViewModel : BindableBase
    {
        private readonly ILocalisationManager _loc;

        public int Number { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The localization keys add 2000 to Number, so Number 5 reads "Challenge_2005". These
        /// computed names raise no change notifications.
        /// </summary>
        public string Name => _loc[string.Format("Challenge_{0}", (Number + 2000))];
        public string ShortName => _loc[string.Format("Challenge_Short_{0}", (Number + 2000))];

        /// <summary>
        /// Returns a picture only for a finished challenge. Any status other than Succeed or Failed
        /// yields an empty string.
        /// </summary>
        public string Image
        {
            get
            {
                if (Status == ChallengeStatus.Succeed)
                {
                    return "picto_challengevic.png";
                }
                else if (Status == ChallengeStatus.Failed)
                {
                    return "picto_challengevicfailed.png";
                }
                else
                {
                    return "";
                }
            }
        }

        public bool IsFinished => Status == ChallengeStatus.Succeed || Status == ChallengeStatus.Failed;

        private double target;
        public double Target
        {
            get { return target; }
            set { SetProperty(ref target, value); RaisePropertyChanged("Remaining"); RaisePropertyChanged("Total"); RaisePropertyChanged("ResolvedTotal"); RaisePropertyChanged("ResolvedDone"); RaisePropertyChanged("ResolvedTitle"); }
        }

        private double forecast;
        public double Forecast
        {
            get { return forecast; }
            set { SetProperty(ref forecast, value); RaisePropertyChanged("Remaining"); RaisePropertyChanged("Total"); RaisePropertyChanged("ResolvedTotal"); RaisePropertyChanged("ResolvedDone"); RaisePropertyChanged("ResolvedTitle"); }
        }

        private double turnover;
        public double Turnover
        {
            get { return turnover; }
            set { SetProperty(ref turnover, value); RaisePropertyChanged("Remaining"); RaisePropertyChanged("Total"); RaisePropertyChanged("ResolvedTotal"); RaisePropertyChanged("ResolvedDone"); RaisePropertyChanged("ResolvedTitle"); }
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public DateTime? CompletionDate { get; set; }

        public double DemoAverage { get; set; }


        private ChallengeStatus status;
        public ChallengeStatus Status
        {
            get { return status; }
            set
            {
                SetProperty(ref status, value);
                RaisePropertyChanged("Remaining");
                RaisePropertyChanged("Total");
                RaisePropertyChanged("ResolvedTotal");
                RaisePropertyChanged("ResolvedDone");
                RaisePropertyChanged("ResolvedTitle");
            }
        }

        public double Remaining => Target - Turnover;
        /// <summary>
        /// Before the start date this returns the length of the whole period. After it, it returns
        /// the whole days left until EndDate plus one, so 3 days and 5 hours left gives 4. An
        /// EndDate already passed yields one or less.
        /// </summary>
        public int RemainingDays => StartDate >= DateTime.Now ? (EndDate - StartDate).Days : (EndDate - DateTime.Now).Days + 1;
        /// <summary>
        /// Shows "-" for any status other than Ongoing, or when no localization manager was given.
        /// </summary>
        public string RemainingDaysText => Status != ChallengeStatus.Ongoing || _loc == null ? "-" : string.Format(_loc["Label_XDays"], RemainingDays);
        public double Total => Turnover + Forecast;
        /// <summary>
        /// Both cap at Target once turnover reaches it. Target 1000, Turnover 800 and Forecast 300
        /// give ResolvedTotal 1100 and ResolvedDone 800, while Turnover 1200 gives 1000 for both.
        /// </summary>
        public double ResolvedTotal => Turnover < Target ? Total : Target;
        public double ResolvedDone => Turnover < Target ? Turnover : Target;

        /// <summary>
        /// The Ongoing text fills in the remaining amount, the demos still needed and the days
        /// left. Demos needed is Remaining divided by DemoAverage, rounded up, so 450 / 200 gives
        /// 3, and a zero average gives 0 instead of dividing.
        /// </summary>
        public string ResolvedTitle
        {
            get
            {
                switch (Status)
                {
                    case ChallengeStatus.Succeed:
                        return string.Format(_loc["Message_ChallengeDone"], Name);
                    case ChallengeStatus.Ongoing:
                        return string.Format(_loc["Dashboard_VicRemainingText"], Remaining, DemoAverage == 0 ? 0 : Math.Ceiling(Remaining / DemoAverage), RemainingDays);
                    case ChallengeStatus.Failed:
                        return _loc["Dashboard_VicFailedText"];
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// _loc is assigned first because Title is looked up through it right away. Status is cast
        /// directly from the DTO's numeric value to ChallengeStatus.
        /// </summary>
        public VicViewModel(VicDataDto vicdata, ILocalisationManager loc)
        {
            _loc = loc;

            Number = vicdata.VicNumber;
            Title = _loc[string.Format("Challenge_{0}", 2000 + Number)];
            Target = vicdata.Target;
            Turnover = vicdata.Turnover;
            Forecast = vicdata.Forecast;
            StartDate = vicdata.StartDate;
            EndDate = vicdata.EndDate;
            DemoAverage = vicdata.DemoTurnoverAverage;
            Status = (ChallengeStatus)vicdata.Status;
            CompletionDate = vicdata.CompletionDate;
        }
    }
}
