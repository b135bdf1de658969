/*
 * Presents one challenge by comparing turnover done and forecast against a target, and builds a
 * localized progress message from the localisation manager resolved through the Prism container.
 * The constructor subscribes to culture-change messages so the localized properties are announced
 * again, and Dispose must be called to end that subscription.
 */
using System;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Models.Dto;
using Prism;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class ChallengeViewModel : BindableBase, IDisposable
    {
        public int ChallengeId { get; set; }

        /// <summary>
        /// Looked up on every read with the key Challenge_ followed by the id, so it follows the
        /// current culture.
        /// </summary>
        public string Name => Loc[$"Challenge_{ChallengeId}"];

        public ILocalisationManager Loc => PrismApplicationBase.Current.Container.Resolve(typeof(ILocalisationManager)) as ILocalisationManager;

        ChallengeInfoData challengeInfo;
        public ChallengeInfoData ChallengeInfo
        {
            get { return challengeInfo; }
            set { SetProperty(ref challengeInfo, value); }
        }

        /// <summary>
        /// Done and Forecast raise no change notification, and Remaining, Total, ResolvedDone and
        /// IsDone are recomputed from them on each read.
        /// </summary>
        public double Done { get; set; }
        public double Forecast { get; set; }

        private double target;
        public double Target
        {
            get { return target; }
            set { SetProperty(ref target, value); }
        }

        public double Remaining => Target - Done;

        public double Total => Done + Forecast;

        public double DemoTurnoverAverage { get; set; }

        /// <summary>
        /// Done plus forecast, capped at Target. With Target 3000, Done 2000 and Forecast 1500, the
        /// sum of 3500 gives 3000. With Done 1000 and Forecast 500, it gives 1500.
        /// </summary>
        public double ResolvedDone => IsDone ? Target : (Done + Forecast) > Target ? Target : (Done + Forecast);

        /// <summary>
        /// Only Done counts toward reaching Target here, and Forecast is ignored.
        /// </summary>
        public bool IsDone => Remaining <= 0;
        public bool IsVip => ChallengeInfo?.ChallengeId == 9;
        public bool IsNotDone => !IsDone;

        public bool IsPast { get; internal set; }

        /// <summary>
        /// The arguments are the remaining amount, the number of average-sized turnovers still
        /// needed rounded up, a plural suffix and the name. Remaining 1600 over an average of 750
        /// gives 2.13, so 3 with "s".
        /// </summary>
        public string Comments => String.Format(Loc["Message_ChallengeRunning"], Remaining, Math.Ceiling(Remaining / DemoTurnoverAverage), Math.Ceiling(Remaining / DemoTurnoverAverage) > 1 ? "s" : "", Name);

        public ChallengeViewModel()
        {
            MessagingCenter.Subscribe<object, CultureChangedMessage>(this, string.Empty, OnCultureChanged);
        }

        void OnCultureChanged(object s, CultureChangedMessage ccm)
        {
            RaisePropertyChanged(nameof(Comments));
            RaisePropertyChanged(nameof(ChallengeInfo));
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<object, CultureChangedMessage>(this, string.Empty);
        }
    }
}
