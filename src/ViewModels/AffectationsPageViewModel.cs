/*
 * Lists demos filtered by status and search text, one page at a time, and lets the user open a
 * demo or refuse it. Loading has two halves. LoadAffectationsAsync and LoadMoreAffectationsAsync
 * only ask IDemosServices to fetch, and keep its bool result as CanLoadMore. The demos themselves
 * come back through a MessagingCenter DataReceivedMessage, whose FetchAction says whether to
 * replace Items.Data or append to it. Picking another SelectedStatusCategory runs RefreshCommand,
 * and connectivity messages re-query the refuse and load-more commands. The subscription made in
 * the constructor lasts until Destroy.
 */
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Dto;
using Victoria.DelegateApp.Portable.ViewModels.Common;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    /// <summary>
    /// The demos a manager affects kits to: filtered by status, refused or opened from the list.
    /// </summary>
    public class AffectationsPageViewModel : ViewModelBase
    {
        #region [ Variables ]

        private readonly IAppState _appState;
        private readonly IDemosServices _demosServices;
        private readonly IPageDialogService _dialogService;

        private ICommand openCommand;
        private ICommand affectationCommand;
        private ICommand refuseCommand;
        private ICommand refreshCommand;
        private ICommand onLoadMoreCommand;

        /// <summary>
        /// The same instance is kept for the page's life; only its Data is replaced or appended to,
        /// and its PageIndex holds the last page asked for.
        /// </summary>
        private HasMoreCollectionViewModelBase<DemoInfoViewModel> items;
        private DemoStatusCategoryViewModel selectedStatusCategory;
        private string searchText;
        private bool canLoadMore;

        #endregion

        #region [ Props ]

        public ICommand OpenCommand { get => openCommand; set => SetProperty(ref openCommand, value); }

        public ICommand AffectationCommand { get => affectationCommand; set => SetProperty(ref affectationCommand, value); }

        public ICommand RefuseCommand { get => refuseCommand; set => SetProperty(ref refuseCommand, value); }

        public ICommand RefreshCommand { get => refreshCommand; set => SetProperty(ref refreshCommand, value); }

        public ICommand OnLoadMoreCommand { get => onLoadMoreCommand; set => SetProperty(ref onLoadMoreCommand, value); }

        public HasMoreCollectionViewModelBase<DemoInfoViewModel> Items { get => items; set => SetProperty(ref items, value); }

        public List<DemoStatusCategoryViewModel> StatusCategories { get; }

        public DemoStatusCategoryViewModel SelectedStatusCategory
        {
            get => selectedStatusCategory;
            set
            {
                // Null and the already selected category are ignored, so choosing the current
                // filter again does not reload the list.
                if (value == null || value == selectedStatusCategory)
                {
                    return;
                }
                SetProperty(ref selectedStatusCategory, value);
                // Only the chosen category keeps IsSelected true; all others are cleared.
                StatusCategories.ForEach(c => c.IsSelected = c == value);
                // Reloads from page 0 with the new StatusId.
                RefreshCommand?.Execute(null);
            }
        }

        public string SearchText { get => searchText; set => SetProperty(ref searchText, value); }

        /// <summary>
        /// Loading more needs both a last fetch that reported more data and a connection;
        /// OnLoadMoreCommand's CanExecute reads this.
        /// </summary>
        public bool CanLoadMore { get => canLoadMore && IsConnected; set => SetProperty(ref canLoadMore, value); }

        #endregion

        #region [ Ctors ]

        public AffectationsPageViewModel(
            INavigationService navigationService,
            IAppState appState,
            IDemosServices demosServices,
            ILocalisationManager locManager,
            IPageDialogService dialogService)
            : base(navigationService, locManager)
        {
            _appState = appState;
            _demosServices = demosServices;
            _dialogService = dialogService;
            IsConnected = appState.IsConnected;

            Items = new HasMoreCollectionViewModelBase<DemoInfoViewModel>(new List<DemoInfoViewModel>());

            // All statuses first, then the statuses a demo goes through (2 to be affected, 1 affected, 3 refused).
            StatusCategories = new List<DemoStatusCategoryViewModel>
            {
                new DemoStatusCategoryViewModel(null, Loc["Label_AllStatuses"]),
                new DemoStatusCategoryViewModel(2, Loc["DemoStatus_2"]),
                new DemoStatusCategoryViewModel(1, Loc["DemoStatus_1"]),
                new DemoStatusCategoryViewModel(3, Loc["DemoStatus_3"]),
            };
            // The "all statuses" entry (StatusId null) is the first filter. The field is set
            // directly so that the setter's refresh does not run before the commands below exist.
            selectedStatusCategory = StatusCategories.First();
            selectedStatusCategory.IsSelected = true;

            OpenCommand = new Command<object>(async (demo) => await OnOpenCommand(demo));
            // Uses the same handler as OpenCommand, so affecting a demo also navigates to
            // AffectationDetailPage with that demo.
            AffectationCommand = new Command<object>(async (demo) => await OnOpenCommand(demo));
            // Allowed only while connected. OnRefuseCommand checks again, because CanExecute is
            // re-queried only when a connectivity message arrives.
            RefuseCommand = new Command<DemoInfoViewModel>(async (demo) => await OnRefuseCommand(demo), (demo) => IsConnected);
            RefreshCommand = new Command(async () => await LoadAffectationsAsync());
            OnLoadMoreCommand = new Command(async () => await LoadMoreAffectationsAsync(), () => CanLoadMore);

            // Takes every DataReceivedMessage<List<DemoDto>> sent with an empty message name, from
            // any sender. This is where the list is filled; the fetch calls only return whether
            // more pages exist.
            MessagingCenter.Subscribe<object, DataReceivedMessage<List<DemoDto>>>(this, string.Empty, OnDataReceivedMessage);

            // The first load runs on a thread-pool thread and is not awaited; list changes are
            // posted back to the main thread in OnDataReceivedMessage.
            Task.Run(async () => await LoadAffectationsAsync());
        }

        #endregion

        #region [ Methods ]

        protected override void OnConnectivityChangedMessage(object obj, ConnectivityChangedMessage mess)
        {
            base.OnConnectivityChangedMessage(obj, mess);
            // CanLoadMore reads IsConnected, so its binding is raised again. ChangeCanExecute
            // makes both commands re-run their predicates.
            RaisePropertyChanged(nameof(CanLoadMore));
            (RefuseCommand as Command<DemoInfoViewModel>)?.ChangeCanExecute();
            (OnLoadMoreCommand as Command)?.ChangeCanExecute();
        }

        /// <summary>
        /// The current user's DelegateType as a short, sent with each fetch.
        /// </summary>
        private short DelegateType => (short)_appState.UserInfo.Current.DelegateType;

        private async Task LoadAffectationsAsync()
        {
            // A fetch asked for while another runs, such as a filter change during loading, is
            // dropped, not queued.
            if (IsBusy) return;
            IsBusy = true;
            // Paging restarts at 0, and the Refresh tag makes the received data replace the list.
            Items.PageIndex = 0;
            CanLoadMore = await _demosServices.GetAffectationsAsync(SelectedStatusCategory?.StatusId, DelegateType, SearchText, 0, FetchAction.Refresh);
            IsBusy = false;
        }

        private async Task LoadMoreAffectationsAsync()
        {
            if (IsBusy) return;
            IsBusy = true;
            // The index moves before the call. For example, after page 0 this asks for page 1,
            // tagged LoadMore so that the results are appended.
            Items.PageIndex += 1;
            CanLoadMore = await _demosServices.GetAffectationsAsync(SelectedStatusCategory?.StatusId, DelegateType, SearchText, Items.PageIndex, FetchAction.LoadMore);
            IsBusy = false;
        }

        private void OnDataReceivedMessage(object obj, DataReceivedMessage<List<DemoDto>> mess)
        {
            // Null data becomes an empty list, so a Refresh with no data empties the list and a
            // LoadMore adds nothing.
            var vms = (mess.Data ?? new List<DemoDto>()).Select(s => new DemoInfoViewModel(s)).ToList();

            // View models are built on the calling thread; only the collection change runs on the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (mess.Action == FetchAction.LoadMore)
                {
                    foreach (var vm in vms)
                    {
                        Items.Data.Add(vm);
                    }
                }
                else
                {
                    // Any action other than LoadMore replaces the whole collection with a new one.
                    Items.Data = new ObservableCollection<DemoInfoViewModel>(vms);
                }
                RaisePropertyChanged(nameof(Items));
            });
        }

        private async Task OnOpenCommand(object obj)
        {
            // Takes either a DemoInfoViewModel directly or a Syncfusion ItemTappedEventArgs, whose
            // ItemData is used; anything else is ignored.
            var demo = obj as DemoInfoViewModel ?? (obj as Syncfusion.ListView.XForms.ItemTappedEventArgs)?.ItemData as DemoInfoViewModel;
            if (demo == null)
            {
                return;
            }

            var navParam = new NavigationParameters();
            // The list's own view model instance is passed, so changes made to it on the next page
            // show in this list.
            navParam.Add("Demo", demo);
            await _navigationService.NavigateAsync("AffectationDetailPage", navParam);
        }

        private async Task OnRefuseCommand(DemoInfoViewModel demo)
        {
            if (demo == null || !IsConnected)
            {
                return;
            }

            // Nothing is sent unless the user answers Yes.
            if (await _dialogService.DisplayAlertAsync(Loc["Message_Alert"], Loc["Message_DemoRefusalConfirmation"], Loc["Global_Yes"], Loc["Global_No"]))
            {
                // 3 is the refused status. The returned DTO updates the item in place, so
                // IsRefusable turns false without a reload; a null result leaves the item
                // unchanged.
                var updated = await _demosServices.UpdateDemoStatusAsync(demo.Id, 3, null);
                if (updated != null)
                {
                    demo.UpdateWithDto(updated);
                }
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // Drops the constructor's subscription so that later messages no longer reach this
            // instance.
            MessagingCenter.Unsubscribe<object, DataReceivedMessage<List<DemoDto>>>(this, string.Empty);
        }

        #endregion
    }

    /// <summary>
    /// One status filter of the affectations list; a null StatusId stands for all statuses.
    /// </summary>
    public class DemoStatusCategoryViewModel : BindableBase
    {
        private bool isSelected;

        public short? StatusId { get; }

        public string DisplayName { get; }

        public bool IsSelected { get => isSelected; set => SetProperty(ref isSelected, value); }

        public DemoStatusCategoryViewModel(short? statusId, string displayName)
        {
            StatusId = statusId;
            DisplayName = displayName;
        }
    }
}
