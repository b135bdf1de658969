/*
 * Drives a three-tab dashboard (challenges, wallet, vics) for a chosen delegate type and month.
 * Loads are started without being awaited. OnRefreshAsync picks a loader from the active tab, and
 * the loaders discard what IDashboardServices returns. The data shown is rebuilt from
 * DataReceivedMessage payloads that arrive through MessagingCenter and go to the two receive
 * handlers. Changing SelectedPeriod or SelectedTabName starts a refresh. The constructor seeds the
 * period, tab and toolbar buttons before it subscribes and starts the first loads, and Destroy
 * removes the subscriptions.
 */
using Microsoft.AppCenter;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Interfaces;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Infrastructure.Resources;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Models.Dto;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class DashboardViewModel : ViewModelBase
    {
        #region privates
        private readonly IAppState _appState;
        private readonly ILogger _logger;
        private readonly IDashboardServices _dashboardServices;
        #endregion privates

        #region commands
        private ICommand delegateSelectedCommand;
        private ICommand goPreviousMonthCommand;
        private ICommand goNextMonthCommand;
        private ICommand refreshCommand;
        #endregion commands

        #region properties
        /// <summary>
        /// currentPeriod is the start of the user's last period and stays fixed; selectedPeriod is
        /// the month the user is browsing with the previous and next commands.
        /// </summary>
        private DateTime currentPeriod;
        private DateTime selectedPeriod;
        private DelegateType delegateType;
        private bool isPerformingVics;
        private string selectedTabName;

        /// <summary>
        /// Yearly ladder of challenge steps. BuildYearlyChallengesAsync replaces it as a whole, and
        /// UpdateYearlyChallenges updates it in place.
        /// </summary>
        private ObservableCollection<DashboardStepsViewModel> steps = new ObservableCollection<DashboardStepsViewModel>();
        private VicsDashBoardViewModel vics = new VicsDashBoardViewModel();
        /// <summary>
        /// One entry per item of the latest monthly response; CurrentChallengesViewModel picks the
        /// entry whose DelegateType matches the selected type.
        /// </summary>
        private List<DashboardChallengesViewModel> challengesViewModels = new List<DashboardChallengesViewModel>();
        /// <summary>
        /// Holds wallet totals for the current period only; the monthly handler updates it just
        /// when the response period equals ResolvedCurrentPeriod.
        /// </summary>
        private CurrentWalletViewModel currentWalletViewModel = new CurrentWalletViewModel();
        #endregion properties


        #region properties
        public DelegateTypeViewModel DelegateButton { get; set; }
        public DelegateTypeViewModel CdgButton { get; set; }
        public DelegateTypeViewModel RsButton { get; set; }

        public ICommand DelegateSelectedCommand { get => delegateSelectedCommand; set => SetProperty(ref delegateSelectedCommand, value); }
        public ICommand GoPreviousMonthCommand { get => goPreviousMonthCommand; set => SetProperty(ref goPreviousMonthCommand, value); }
        public ICommand GoNextMonthCommand { get => goNextMonthCommand; set => SetProperty(ref goNextMonthCommand, value); }
        public ICommand RefreshCommand { get => refreshCommand; set => SetProperty(ref refreshCommand, value); }

        /// <summary>
        /// A change also notifies ResolvedCurrentPeriod, because that value is derived from this
        /// one.
        /// </summary>
        public DateTime CurrentPeriod
        {
            get => currentPeriod;
            set
            {
                if (value != currentPeriod)
                {
                    SetProperty(ref currentPeriod, value);
                    RaisePropertyChanged(nameof(ResolvedCurrentPeriod));
                }
            }
        }
        /// <summary>
        /// Setting a different date notifies every value derived from the month, then starts a
        /// refresh of the active tab without force. The comparison uses the full DateTime, so the
        /// previous and next month commands always pass it.
        /// </summary>
        public DateTime SelectedPeriod
        {
            get => selectedPeriod;
            set
            {
                if (value != selectedPeriod)
                {
                    SetProperty(ref selectedPeriod, value);
                    RaisePropertyChanged(nameof(ResolvedSelectedPeriod));
                    RaisePropertyChanged(nameof(IsPastMonth));
                    RaisePropertyChanged(nameof(ChallengeSucceedMessage));
                    // The refresh runs on the thread pool and is not awaited, so the setter
                    // returns at once.
                    Task.Run(async () => await OnRefreshAsync(false));
                }
            }
        }
        /// <summary>
        /// Dependent flags and CurrentChallengesViewModel are notified because the challenges entry
        /// shown is chosen by this type.
        /// </summary>
        public DelegateType DelegateType { get => delegateType; set { if (value != delegateType) { SetProperty(ref delegateType, value); RaisePropertyChanged(nameof(IsDelegate)); RaisePropertyChanged(nameof(IsCdg)); RaisePropertyChanged(nameof(CurrentChallengesViewModel)); } } }

        public bool IsPerformingVics { get => isPerformingVics; set => SetProperty(ref isPerformingVics, value); }
        /// <summary>
        /// Unlike the other setters, this one refreshes and calls RaiseUpdate on the buttons on
        /// every assignment, even for the same value. The buttons are null while the constructor
        /// first sets the tab, which the ?. calls allow for.
        /// </summary>
        public string SelectedTabName { get => selectedTabName; set { SetProperty(ref selectedTabName, value); Task.Run(async () => await OnRefreshAsync(false)); DelegateButton?.RaiseUpdate(); CdgButton?.RaiseUpdate(); RsButton?.RaiseUpdate(); } }

        public bool IsPastMonth => SelectedPeriod < CurrentPeriod;
        public bool IsDelegate => DelegateType == DelegateType.Delegate;
        public bool IsCdg => DelegateType == DelegateType.Cdg;
        public bool IsCompany => DelegateType == DelegateType.Company;
        public bool IsCurrentUserCdgOrUpper => _appState.UserInfo.Current.DelegateType >= DelegateType.Cdg;
        /// <summary>
        /// Past months get Message_Iwas, while the current month and later months get Message_Iam.
        /// </summary>
        public string ChallengeSucceedMessage => IsPastMonth ? Loc[Messages.Message_Iwas] : Loc[Messages.Message_Iam];

        public ObservableCollection<DashboardStepsViewModel> Steps { get => steps; set => SetProperty(ref steps, value); }
        public VicsDashBoardViewModel Vics { get => vics; set => SetProperty(ref vics, value); }


        public List<DashboardChallengesViewModel> ChallengesViewModels { get => challengesViewModels; set => SetProperty(ref challengesViewModels, value); }

        /// <summary>
        /// When no entry matches, a new empty instance is returned on each read, so bindings never
        /// receive null.
        /// </summary>
        public DashboardChallengesViewModel CurrentChallengesViewModel => ChallengesViewModels.FirstOrDefault(f => f.DelegateType == DelegateType) ?? new DashboardChallengesViewModel();

        public CurrentWalletViewModel CurrentWalletViewModel { get => currentWalletViewModel; set => SetProperty(ref currentWalletViewModel, value); }

        /// <summary>
        /// Encodes a month as yyyyMM, for example March 2024 gives 2024 * 100 + 3 = 202403. This is
        /// the same form LoadMonthlyDataAsync sends and the monthly handler compares against.
        /// </summary>
        public int ResolvedSelectedPeriod => (SelectedPeriod.Year * 100) + SelectedPeriod.Month;
        public int ResolvedCurrentPeriod => (CurrentPeriod.Year * 100) + CurrentPeriod.Month;

        /// <summary>
        /// The month toolbar shows only on the challenges and wallet tabs; the vics tab and any
        /// other name hide it.
        /// </summary>
        public bool MustShowToolbar => SelectedTabName == nameof(PageNames.ChallengesTab) || SelectedTabName == nameof(PageNames.WalletTab);
        #endregion properties


        #region ctor
        public DashboardViewModel(INavigationService navigationService, ILocalisationManager locManager, IAppState appState, ILogger logger, IDashboardServices dashboardServices) : base(navigationService, locManager)
        {
            _appState = appState;
            _logger = logger;
            _dashboardServices = dashboardServices;
            IsConnected = _appState.IsConnected;
            this.currentPeriod = new PeriodInfo(_appState.UserSettings.LastPeriod).StartDate;
            IsPerformingVics = _appState.UserInfo.Current.IsPerformingVics;

            // Writing the field skips the SelectedPeriod setter, so no refresh fires here and
            // IsPastMonth starts false.
            selectedPeriod = currentPeriod;
            // Assigned through the property, so this already starts a refresh and runs the
            // setter's button updates while the buttons are still null.
            SelectedTabName = nameof(PageNames.ChallengesTab);

            // MustShowToolbar is true here because the tab was just set to ChallengesTab, so
            // visibility depends only on the user's type. The Delegate button shows for exactly
            // Delegate, and the Cdg and Rs buttons show for that type or any higher enum value.
            this.DelegateButton = new DelegateTypeViewModel() { Index = 0, DelegateType = DelegateType.Delegate, Source = $"{Icons.DelegateOff}.png", SelectedSource = $"{Icons.DelegateOn}.png", IsVisible = MustShowToolbar ? _appState.UserInfo.Current?.DelegateType == DelegateType.Delegate : false };
            this.CdgButton = new DelegateTypeViewModel() { Index = 1, DelegateType = DelegateType.Cdg, Source = $"{Icons.CdgOff}.png", SelectedSource = $"{Icons.CdgOn}.png", IsVisible = MustShowToolbar ? _appState.UserInfo.Current?.DelegateType >= DelegateType.Cdg : false };
            this.RsButton = new DelegateTypeViewModel() { Index = 2, DelegateType = DelegateType.Rs, Source = $"{Icons.RsOff}.png", SelectedSource = $"{Icons.RsOn}.png", IsVisible = MustShowToolbar ? _appState.UserInfo.Current?.DelegateType >= DelegateType.Rs : false };

            this.DelegateSelectedCommand = new Command<DelegateType>(OnDelegateSelected);
            // AddMonths handles year boundaries, so January 2024 minus one gives December 2023;
            // the SelectedPeriod setter then triggers the refresh.
            this.GoPreviousMonthCommand = new Command(() => { SelectedPeriod = SelectedPeriod.AddMonths(-1); });
            this.GoNextMonthCommand = new Command(() => { SelectedPeriod = SelectedPeriod.AddMonths(1); });
            this.RefreshCommand = new Command(async () => await OnRefreshAsync(true));

            // Both subscriptions use the same sender type and message name that Destroy passes to
            // Unsubscribe.
            MessagingCenter.Subscribe<object, DataReceivedMessage<DashboardDataResponse>>(this, string.Empty, OnDashboardMonthlyDataReceivedMessage);
            MessagingCenter.Subscribe<object, DataReceivedMessage<DashboardVicsResponse>>(this, string.Empty, OnDashboardVicsDataReceivedMessage);

            // Syncs the button selection and DelegateType with the user's own type before the
            // first loads read DelegateType.
            OnDelegateSelected(_appState.UserInfo.Current.DelegateType);

            // These three loads run at the same time. Steps may be built before wallet totals
            // arrive, and the monthly handler later refreshes their Done values.
            Task.Run(async () => await OnRefreshAsync(false));
            Task.Run(async () => await LoadVicsDataAsync(false));
            Task.Run(async () => await BuildYearlyChallengesAsync());
        }
        #endregion ctor

        /// <summary>
        /// Does nothing while no delegate type is selected or the tab name is not one of the three.
        /// The challenges tab loads the browsed month, while the wallet tab always loads the
        /// current month. force is true only from RefreshCommand.
        /// </summary>
        private async Task OnRefreshAsync(bool force)
        {
            if (DelegateType == DelegateType.None)
            {
                return;
            }

            switch (SelectedTabName)
            {
                case nameof(PageNames.ChallengesTab):
                    await LoadMonthlyDataAsync(SelectedPeriod, force);
                    break;
                case nameof(PageNames.WalletTab):
                    await LoadMonthlyDataAsync(CurrentPeriod, force);
                    break;
                case nameof(PageNames.VicsTab):
                    await LoadVicsDataAsync(force);
                    break;
            }
        }

        #region generic event Handlers
        protected override void OnConnectivityChangedMessage(object obj, ConnectivityChangedMessage mess)
        {
            base.OnConnectivityChangedMessage(obj, mess);
        }
        protected override void OnCultureChanged(object obj, CultureChangedMessage mess)
        {
            base.OnCultureChanged(obj, mess);
            // Only step names need re-localising here; the period notifications let bound date
            // texts be formatted again in the new culture.
            Steps.ForEach(s => s.EventName = Loc[string.Format(Messages.Challenge_X, s.ChallengeInfo.ChallengeId)]);
            RaisePropertyChanged(nameof(Steps));
            RaisePropertyChanged(nameof(SelectedPeriod));
            RaisePropertyChanged(nameof(CurrentPeriod));
        }
        #endregion generic event Handlers
        #region Specific event Handlers
        /// <summary>
        /// Null data clears the challenges, so CurrentChallengesViewModel falls back to an empty
        /// instance. If the challenge infos for the response period come back null, the existing
        /// state is kept. The wallet is updated only for the current period, so browsing past
        /// months does not overwrite it, and step progress is refreshed afterwards.
        /// </summary>
        private async void OnDashboardMonthlyDataReceivedMessage(object s, DataReceivedMessage<DashboardDataResponse> mess)
        {
            if (mess.Data == null)
            {
                ChallengesViewModels.Clear();
                RaisePropertyChanged(nameof(CurrentChallengesViewModel));
                return;
            }

            var challengeInfos = await _dashboardServices.GetChallengeInfosAsync(mess.Data.Period);
            if (challengeInfos == null)
            {
                return;
            }
            ChallengesViewModels = mess.Data.Data.Select(i => new DashboardChallengesViewModel(i, challengeInfos)).ToList();
            if (mess.Data.Period == ResolvedCurrentPeriod)
            {
                this.CurrentWalletViewModel.UpdateWithDtos(mess.Data.Data);
            }
            RaisePropertyChanged(nameof(CurrentChallengesViewModel));
            UpdateYearlyChallenges();
        }

        /// <summary>
        /// A null response or null list gives an empty collection, so old vics are replaced rather
        /// than kept.
        /// </summary>
        private void OnDashboardVicsDataReceivedMessage(object s, DataReceivedMessage<DashboardVicsResponse> mess)
            => Vics.Vics = new ObservableCollection<VicViewModel>(mess.Data?.Data?.Select(v => new VicViewModel(v, Loc)).ToList() ?? new List<VicViewModel>());


        #endregion Specific event Handlers

        #region private methods
        /// <summary>
        /// At most one button ends up selected; a type matching none of the three, such as Company,
        /// leaves all unselected. DelegateType is set last, which raises its dependent
        /// notifications.
        /// </summary>
        private void OnDelegateSelected(DelegateType selectedType)
        {
            DelegateButton.IsSelected = selectedType == DelegateType.Delegate;
            CdgButton.IsSelected = selectedType == DelegateType.Cdg;
            RsButton.IsSelected = selectedType == DelegateType.Rs;
            DelegateType = selectedType;
        }

        /// <summary>
        /// Builds the ladder from the current year's challenge infos that target Delegate and whose
        /// ChallengeId is not 9. Each step's Done value is seeded from the wallet totals. A null
        /// result leaves Steps unchanged.
        /// </summary>
        private async Task BuildYearlyChallengesAsync()
        {
            var infos = await _dashboardServices.GetChallengeInfosAsync(CurrentPeriod.Year);
            if (infos == null)
            {
                return;
            }
            var newSteps = new List<DashboardStepsViewModel>();
            foreach (var info in infos.Where(w => w.ChallengeId != 9 && w.TargetDelegateType == DelegateType.Delegate).ToList())
            {
                newSteps.Add(new DashboardStepsViewModel()
                {
                    ChallengeInfo = info,
                    Done = info.ChallengeId == 9 ? currentWalletViewModel.VipCumulated : currentWalletViewModel.TurnoverCumulatedAsDelegate,
                    EventName = Loc[string.Format(Messages.Challenge_X, info.ChallengeId)]
                });
            }
            // Ordering by Target and taking the last element marks the step with the largest
            // Target; among equal targets the stable sort makes it the one that came last in the
            // list.
            var toMatriarchyStep = newSteps.OrderBy(o => o.Target).LastOrDefault();
            if (toMatriarchyStep != null)
            {
                toMatriarchyStep.IsLast = true;
            }
            Steps = new ObservableCollection<DashboardStepsViewModel>(newSteps);
        }
        /// <summary>
        /// VIP steps take VipCumulated; all other steps take TurnoverCumulatedAsDelegate.
        /// </summary>
        private void UpdateYearlyChallenges()
            => Steps.ForEach(e => { e.Done = e.IsVip ? currentWalletViewModel.VipCumulated : currentWalletViewModel.TurnoverCumulatedAsDelegate; });
        #endregion privat methods

        #region public methods
        /// <summary>
        /// Sends a tracking event with the user id and the period as yyyyMM, then requests that
        /// month as the same integer form. It returns true in every case, regardless of the service
        /// result.
        /// </summary>
        public async Task<bool> LoadMonthlyDataAsync(DateTime period, bool force = false)
        {
            IsBusy = true;
            DependencyService.Get<IEventTracker>().SendEvent("LoadingDashboard", new Dictionary<string, string> {
                { nameof(_appState.UserInfo.Current.Id), _appState.UserInfo.UserId },
                { "Period", period.ToString("yyyyMM") }
            });

            CurrentChallengesViewModel.Period = period;
            await _dashboardServices.GetMonthlyDataAsync((period.Year * 100) + period.Month, force);

            IsBusy = false;
            return true;
        }
        /// <summary>
        /// Returns false without calling the service when the user does not perform vics.
        /// </summary>
        public async Task<bool> LoadVicsDataAsync(bool force = false)
        {
            if (!IsPerformingVics) return false;
            IsBusy = true;
            await _dashboardServices.GetVicsDataAsync(force);
            IsBusy = false;
            return true;
        }
        #endregion public methods

        #region Base override
        /// <summary>
        /// Unsubscribing both messages stops this instance from receiving dashboard data after it
        /// is destroyed.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            MessagingCenter.Unsubscribe<object, DataReceivedMessage<DashboardDataResponse>>(this, string.Empty);
            MessagingCenter.Unsubscribe<object, DataReceivedMessage<DashboardVicsResponse>>(this, string.Empty);
        }
        #endregion Base override
    }

}
