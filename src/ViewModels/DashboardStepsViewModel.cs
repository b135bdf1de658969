/*
 * Represents one dashboard step: a challenge's turnover target and the amount done toward it.
 */
using Prism.Mvvm;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Models;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class DashboardStepsViewModel : BindableBase
    {
        ChallengeInfoData challengeInfo;
        public ChallengeInfoData ChallengeInfo
        {
            get => challengeInfo;
            set => SetProperty(ref challengeInfo, value);
        }

        double done;
        public double Done
        {
            get => done;
            set
            {
                SetProperty(ref done, value);
                // IsDone depends on Done, so it is announced again here.
                RaisePropertyChanged(nameof(IsDone));
            }
        }

        public double Target
        {
            // Without ChallengeInfo the target is 0, so any non-negative Done counts as done.
            get => challengeInfo?.GetTarget(ChallengeTargetType.Turnover) ?? 0;
        }

        public bool IsDone => Done >= Target;

        public string EventName { get; set; }

        public string Comments { get; set; }

        public bool IsLast { get; set; }

        public bool IsVip => challengeInfo?.ChallengeId == 9;
    }
}
