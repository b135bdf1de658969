/*
 * Holds the next-challenge motivation figures for a dashboard, filled from a DashboardDataDto by
 * UpdateWithDto. Each setter also raises the computed properties that depend on it, which keeps
 * EarningsDelta, EarningsDeltaText and MotivationText current in bindings. The constructor
 * subscribes to culture change messages so the localized MotivationText is refreshed. Dispose
 * removes that subscription and must be called when the instance is discarded.
 */
using Prism;
using Prism.Mvvm;
using Prism.Unity;
using System;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Dto;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class MotivationViewModel : BindableBase, IDisposable
    {
        private double earningsWithForecast;
        private double earningsOnNextChallenge;
        private int demosNeededForNextChallenge;
        private short nextChallengeId;
        private bool isVisible;
        private bool isPast = true;

        /// <summary>
        /// Resolved from the application container on every read rather than stored, so each
        /// localized lookup goes through the container.
        /// </summary>
        public ILocalisationManager Loc => PrismApplicationBase.Current.Container.Resolve(typeof(ILocalisationManager)) as ILocalisationManager;

        public double EarningsWithForecast
        {
            get { return earningsWithForecast; }
            set
            {
                SetProperty(ref earningsWithForecast, value);
                RaisePropertyChanged("EarningsDelta");
                RaisePropertyChanged("EarningsDeltaText");
            }
        }

        public double EarningsOnNextChallenge
        {
            get { return earningsOnNextChallenge; }
            set
            {
                SetProperty(ref earningsOnNextChallenge, value);
                RaisePropertyChanged("EarningsDelta");
                RaisePropertyChanged("EarningsDeltaText");
            }
        }

        public int DemosNeededForNextChallenge
        {
            get { return demosNeededForNextChallenge; }
            set
            {
                SetProperty(ref demosNeededForNextChallenge, value);
                RaisePropertyChanged("MotivationText");
            }
        }

        public short NextChallengeId
        {
            get { return nextChallengeId; }
            set
            {
                SetProperty(ref nextChallengeId, value);
                RaisePropertyChanged("MotivationText");
            }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                SetProperty(ref isVisible, value);
            }
        }

        /// <summary>
        /// Clamped at zero: next-challenge earnings of 1500 and a forecast of 1200 give 300, while
        /// a forecast of 1600 gives 0 rather than a negative gap.
        /// </summary>
        public double EarningsDelta => Math.Max(EarningsOnNextChallenge - EarningsWithForecast, 0);

        /// <summary>
        /// The challenge title key is built from the id, so id 5 looks up "Challenge_5". The title
        /// and the demo count then fill the localized message.
        /// </summary>
        public string MotivationText => string.Format(Loc["Message_NextChallengeMotivation"], Loc[$"Challenge_{NextChallengeId}"], DemosNeededForNextChallenge);

        /// <summary>
        /// Formats a whole currency amount in the current culture with a leading plus, so 300
        /// becomes "+ " followed by the culture's currency form of 300 with no decimals.
        /// </summary>
        public string EarningsDeltaText => string.Format("+ {0:C0}", EarningsDelta);

        public MotivationViewModel()
        {
            // Only MotivationText is raised on a culture change, since it is the only property
            // read through Loc.
            MessagingCenter.Subscribe<object, CultureChangedMessage>(this, string.Empty, OnCultureChanged);
        }

        private void OnCultureChanged(object s, CultureChangedMessage ccm)
        {
            RaisePropertyChanged("MotivationText");
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<object, CultureChangedMessage>(this, string.Empty);
        }

        /// <summary>
        /// A null DTO leaves all values as they were. Each value is set through its setter so the
        /// dependent change notifications fire.
        /// </summary>
        public void UpdateWithDto(DashboardDataDto dto)
        {
            if (dto == null)
            {
                return;
            }

            isPast = dto.IsPast;
            IsVisible = dto.IsNextChallengeMotivationVisible;

            NextChallengeId = dto.NextChallengeId;
            EarningsWithForecast = dto.EarningsWithForecast;
            EarningsOnNextChallenge = dto.EarningsOnNextChallenge;
            DemosNeededForNextChallenge = dto.DemosNeededForNextChallenge;
        }
    }
}
