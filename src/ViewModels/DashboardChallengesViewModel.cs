/*
 * Summarises one dashboard period: turnover, motivation, up to two upcoming challenges and the
 * highest challenge already reached. UpdateWithDto fills everything from a dashboard record and
 * the full list of challenge definitions, keeping only those for the record's delegate type.
 * ChallengeTitle picks a localized heading from that result, using the localisation manager
 * resolved in the parameterless constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Models.Dto;
using Victoria.DelegateApp.Portable.Interfaces;
using Prism;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class DashboardChallengesViewModel : BindableBase
    {
        public DelegateType DelegateType { get; set; }

        public bool IsPast { get; private set; }

        ILocalisationManager _locManager;
        TurnoverViewModel turnover = new TurnoverViewModel();

        public TurnoverViewModel Turnover
        {
            get { return turnover; }
            set { SetProperty(ref turnover, value); }
        }

        MotivationViewModel motivation = new MotivationViewModel();
        public MotivationViewModel Motivation
        {
            get { return motivation; }
            set { SetProperty(ref motivation, value); }
        }

        /// <summary>
        /// True when no upcoming challenge is left, some turnover exists and the delegate type is
        /// not Company.
        /// </summary>
        public bool MustShowCongratulations => Challenges?.Count == 0 && Turnover.Done > 0 && DelegateType != DelegateType.Company;

        public string ChallengeTitle
        {
            get
            {
                // The congratulations heading takes priority over the current or historic heading.
                if (MustShowCongratulations)
                    return this._locManager["Message_Congratulations"];
                else if (!IsPast)
                    return this._locManager["Message_MyNextChallenges"];
                else
                    return this._locManager["Message_Historic"];
            }
        }

        ChallengeViewModel lastChallenge;
        public ChallengeViewModel LastChallenge
        {
            get { return lastChallenge; }
            set
            {
                SetProperty(ref lastChallenge, value);
                RaisePropertyChanged(nameof(HasLastChallenge));
            }
        }

        public bool HasLastChallenge => LastChallenge != null;

        ObservableCollection<ChallengeViewModel> challenges = new ObservableCollection<ChallengeViewModel>();
        public ObservableCollection<ChallengeViewModel> Challenges
        {
            get { return challenges; }
            set { SetProperty(ref challenges, value); }
        }

        DateTime period;
        public DateTime Period
        {
            get { return period; }
            set
            {
                if (value != period)
                    SetProperty(ref period, value);
            }
        }

        public DashboardChallengesViewModel()
        {
            // Both constructors run this, the second through this(), before any update.
            _locManager = PrismApplicationBase.Current.Container.Resolve(typeof(ILocalisationManager)) as ILocalisationManager;
        }


        public DashboardChallengesViewModel(DashboardDataDto dto, List<ChallengeInfoData> challengeInfos) : this()
        {
            // Preset to past, then replaced by dto.IsPast unless dto is null.
            IsPast = true;
            UpdateWithDto(dto, challengeInfos);
        }

        public void UpdateWithDto(DashboardDataDto dto, List<ChallengeInfoData> challengeInfos)
        {
            // A null record leaves every property as it was.
            if (dto == null)
                return;

            DelegateType = dto.DelegateType;
            IsPast = dto.IsPast;

            // Values are floored, so 1500.8 shows as 1500.
            Turnover.Done = Math.Floor(dto.Turnover);
            Turnover.Forecast = Math.Floor(dto.Forecast);
            Turnover.Earnings = Math.Floor(dto.Earnings);

            Motivation.UpdateWithDto(dto);

            var tmpChallengesList = new List<ChallengeViewModel>();
            // challengeInfos must not be null. Every matching challenge gets the same done and
            // forecast figures from the record, and only Target differs.
            challengeInfos.Where(w => w.TargetDelegateType == dto.DelegateType)
                                           .ToList()
                                           .ForEach(c =>
                                           {
                                               // DemoTurnoverAverage falls back to 750 when the
                                               // record reports 0, which keeps the division in
                                               // Comments finite.
                                               tmpChallengesList.Add(new ChallengeViewModel
                                               {
                                                   ChallengeInfo = c,
                                                   ChallengeId = c.ChallengeId,
                                                   IsPast = dto.IsPast,
                                                   Done = Math.Floor(dto.TurnoverChallenge),
                                                   Forecast = Math.Floor(dto.ForecastChallenge),
                                                   DemoTurnoverAverage = dto.DemoTurnoverAverage != 0 ? dto.DemoTurnoverAverage : 750,
                                                   Target = c.Targets.FirstOrDefault(f => f.Type == ChallengeTargetType.Turnover).Value,
                                               });
                                           });

            // With targets 1000, 2000, 3000 and 5000 and Done 2500, the unreached 3000 and 5000
            // are shown. IsDone uses Done only, not Forecast.
            Challenges = new ObservableCollection<ChallengeViewModel>(tmpChallengesList.OrderBy(o => o.Target).Where(w => w.IsNotDone).Take(2));
            // The highest reached target, 2000 in that example, or null when none is reached.
            // Setting it also announces HasLastChallenge.
            LastChallenge = tmpChallengesList.OrderBy(o => o.Target).LastOrDefault(w => w.IsDone);
        }
    }
}
