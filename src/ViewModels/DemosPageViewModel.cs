/*
 * Backs a page that lists demos in pages and navigates to a detail page to open or add one. Each
 * load asks the demos service to fetch a page and stores its boolean result as CanLoadMore, while
 * the list itself arrives separately through a DataReceivedMessage handled by
 * OnDataReceivedMessage, which appends or replaces items on the main thread. IsBusy is shared by
 * both load paths so overlapping fetches are skipped. Items switches between a full list and a
 * search list depending on SearchText. Destroy must run to drop the messaging subscriptions made
 * in the constructor.
 */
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
    public class DemosPageViewModel : ViewModelBase
    {
        #region [ Variables ]

        private readonly IAppState _appState;
        private readonly IDemosServices _demosServices;
        private readonly IPageDialogService _dialogService;

        private ICommand openCommand;
        private ICommand addCommand;
        private ICommand refreshCommand;
        private ICommand deleteCommand;

        /// <summary>
        /// Two separate paged lists are kept: items holds the normal listing and searchedItems is
        /// used whenever SearchText is non-empty.
        /// </summary>
        private HasMoreCollectionViewModelBase<DemoInfoViewModel> searchedItems;
        private HasMoreCollectionViewModelBase<DemoInfoViewModel> items;
        private string searchText;


        private ICommand onLoadMoreCommand;
        private bool canLoadMore;

        #endregion

        #region [ Props ]

        public ICommand OpenCommand
        {
            get => openCommand;
            set => SetProperty(ref openCommand, value);
        }

        public ICommand AddCommand
        {
            get => addCommand;
            set => SetProperty(ref addCommand, value);
        }

        public ICommand RefreshCommand
        {
            get => refreshCommand;
            set => SetProperty(ref refreshCommand, value);
        }

        public ICommand DeleteCommand
        {
            get => deleteCommand;
            set => SetProperty(ref deleteCommand, value);
        }

        public HasMoreCollectionViewModelBase<DemoInfoViewModel> Items
        {
            // Reads and writes both follow the current mode, e.g. with SearchText "abc" they use
            // searchedItems, and with null or "" they use items.
            get => IsSearchMode ? searchedItems : items;
            set
            {
                if (IsSearchMode)
                {
                    SetProperty(ref searchedItems, value);
                }
                else
                {
                    SetProperty(ref items, value);
                }
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                SetProperty(ref searchText, value);
                // IsSearchMode is computed from SearchText, so it gets its own change notification
                // here.
                RaisePropertyChanged(nameof(IsSearchMode));
            }
        }

        public ICommand OnLoadMoreCommand
        {
            get => onLoadMoreCommand;
            set => SetProperty(ref onLoadMoreCommand, value);
        }

        public bool CanLoadMore
        {
            // Reports false while offline even if the last fetch said more pages exist.
            get => canLoadMore && IsConnected;
            set => SetProperty(ref canLoadMore, value);
        }

        public bool IsSearchMode => !string.IsNullOrEmpty(SearchText);

        #endregion

        #region [ Ctors ]

        public DemosPageViewModel(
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
            // Only the starting connection state is copied here; later changes come through
            // OnConnectivityChangedMessage.
            IsConnected = appState.IsConnected;

            items = new HasMoreCollectionViewModelBase<DemoInfoViewModel>();
            searchedItems = new HasMoreCollectionViewModelBase<DemoInfoViewModel>();

            OpenCommand = new Command<object>(async (obj) =>
            {
                await OnOpenCommand(obj);
            });

            AddCommand = new Command<object>(async (obj) =>
            {
                await OnAddCommand();
            }, (obj) => IsConnected);

            RefreshCommand = new Command(async () =>
            {
                await LoadDemosAsync();
            });

            OnLoadMoreCommand = new Command(async () =>
            {
                await LoadMoreDemosAsync();
            }, () =>
            {
                return CanLoadMore;
            });

            MessagingCenter.Subscribe<object, DataReceivedMessage<List<DemoDto>>>(this, string.Empty, OnDataReceivedMessage);
            MessagingCenter.Subscribe<object, CultureChangedMessage>(this, string.Empty, OnCultureChanged);
            // The first load runs in the background, so the constructor returns before any data
            // has arrived.
            Task.Run(async () =>
            {
                await LoadDemosAsync();
            });
        }

        protected override void OnConnectivityChangedMessage(object obj, ConnectivityChangedMessage mess)
        {
            base.OnConnectivityChangedMessage(obj, mess);
            // CanLoadMore depends on IsConnected, so bindings must re-read it after a connectivity
            // change.
            RaisePropertyChanged(nameof(CanLoadMore));
            (AddCommand as Command<object>)?.ChangeCanExecute();
        }
        #endregion

        #region [ Methods ]

        private async Task LoadDemosAsync()
        {
            // A refresh started while another load is in flight is dropped rather than queued.
            if (IsBusy) return;
            IsBusy = true;
            // A refresh restarts paging at 0, and the returned flag says whether a further page
            // can be requested.
            Items.PageIndex = 0;
            CanLoadMore = await _demosServices.GetDemosAsync(null, SearchText, 0, FetchAction.Refresh);
            IsBusy = false;
        }

        private async Task LoadMoreDemosAsync()
        {
            if (IsBusy) return;
            IsBusy = true;
            // The page index is advanced before the request, e.g. from 2 to 3, and page 3 is then
            // asked for with LoadMore.
            Items.PageIndex += 1;
            CanLoadMore = await _demosServices.GetDemosAsync(null, SearchText, Items.PageIndex, FetchAction.LoadMore);
            IsBusy = false;
        }

        private void OnDataReceivedMessage(object obj, DataReceivedMessage<List<DemoDto>> mess)
        {

            // DTOs are turned into view models on the calling thread; only the collection changes
            // are moved to the main thread.
            var vms = (from s in mess.Data
                       select new DemoInfoViewModel(s)).ToList();


            Device.BeginInvokeOnMainThread(() =>
            {
                switch (mess.Action)
                {
                    // LoadMore appends to the current list, while Search and Refresh replace it
                    // with a new collection.
                    case FetchAction.LoadMore:
                        foreach (var vm in vms)
                        {
                            Items.Data.Add(vm);
                        }
                        break;

                    case FetchAction.Search:
                        Items.Data = new ObservableCollection<DemoInfoViewModel>(vms);
                        break;

                    case FetchAction.Refresh:
                        Items.Data = new ObservableCollection<DemoInfoViewModel>(vms);
                        break;

                    default:
                        break;
                }

                // Raised after every case so bindings re-read Items, which matters when Data was
                // swapped for a new collection.
                RaisePropertyChanged(nameof(Items));
            });
            // This runs as soon as the main-thread work is queued, not after it has finished.
            IsBusy = false;
        }

        private async Task OnOpenCommand(object obj)
        {
            // The tap argument is expected to be a Syncfusion ItemTappedEventArgs; the tapped demo
            // is passed to the detail page under the key "Demo".
            var arg = obj as Syncfusion.ListView.XForms.ItemTappedEventArgs;
            if (arg.ItemData is DemoInfoViewModel demo)
            {

                var navParam = new NavigationParameters();
                navParam.Add("Demo", demo);
                await _navigationService.NavigateAsync("DemoDetailPage", navParam);
            }
        }

        private async Task OnAddCommand()
        {
            var navParam = new NavigationParameters();
            // A new, empty demo view model is sent under the same "Demo" key that opening an
            // existing demo uses.
            navParam.Add("Demo", new DemoInfoViewModel());
            await _navigationService.NavigateAsync("DemoDetailPage", navParam);
        }

        protected override void OnCultureChanged(object obj, CultureChangedMessage mess)
        {
            base.OnCultureChanged(obj, mess);
        }

        public override void Destroy()
        {
            base.Destroy();

            // Removes both subscriptions so this view model stops receiving data and culture
            // messages once its page is destroyed.
            MessagingCenter.Unsubscribe<object, DataReceivedMessage<List<DemoDto>>>(this, string.Empty);
            MessagingCenter.Unsubscribe<object, CultureChangedMessage>(this, string.Empty);
        }
        #endregion
    }
}
