/*
 * Backs a paged, searchable contact list. Commands start loads through the contact service, and
 * the awaited result of each call only sets whether more pages exist. The contacts are applied in
 * OnDataReceivedMessage on the main thread, where they replace or extend whichever collection is
 * active. IsBusy keeps loads from overlapping, and Destroy ends both messaging subscriptions made
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.ListView.XForms;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Models.Dto;
using Victoria.DelegateApp.Portable.ViewModels.Common;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class ContactsPageViewModel : ViewModelBase
    {
        #region Members

        private readonly IAppState _appState;
        private readonly IContactServices _contactServices;
        private readonly IPageDialogService _dialogService;
        private ICommand openCommand;
        private ICommand addCommand;

        #endregion


        #region Properties

        public ICommand OpenCommand
        {
            get { return openCommand; }
            set { SetProperty(ref openCommand, value); }
        }

        public ICommand AddCommand
        {
            get { return addCommand; }
            set { SetProperty(ref addCommand, value); }
        }

        private ICommand refreshCommand;
        public ICommand RefreshCommand
        {
            get { return refreshCommand; }
            set { SetProperty(ref refreshCommand, value); }
        }

        private ICommand deleteCommand;
        public ICommand DeleteCommand
        {
            get => deleteCommand;
            set => SetProperty(ref deleteCommand, value);
        }

        /// <summary>
        /// Two separate paged collections keep the full list and the search results apart. Items
        /// exposes one of them depending on IsSearchMode, and its setter writes to that same one.
        /// </summary>
        private HasMoreCollectionViewModelBase<ContactInfoViewModel> searchedItems;
        private HasMoreCollectionViewModelBase<ContactInfoViewModel> items;
        public HasMoreCollectionViewModelBase<ContactInfoViewModel> Items
        {
            get { return IsSearchMode ? searchedItems : items; }
            set
            {
                if (IsSearchMode)
                    SetProperty(ref searchedItems, value);
                else
                    SetProperty(ref items, value);
            }
        }

        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                SetProperty(ref searchText, value);
                // IsSearchMode is computed from SearchText, so bindings on it are told here.
                // Clearing the text switches Items back to the full list.
                RaisePropertyChanged(nameof(IsSearchMode));
            }
        }

        private ICommand onLoadMoreCommand;
        public ICommand OnLoadMoreCommand
        {
            get { return onLoadMoreCommand; }
            set { SetProperty(ref onLoadMoreCommand, value); }
        }

        private bool canLoadMore;
        public bool CanLoadMore
        {
            // Reports false while offline even when the service said more pages exist.
            get => canLoadMore && IsConnected;
            set => SetProperty(ref canLoadMore, value);
        }

        public bool IsSearchMode => !string.IsNullOrEmpty(SearchText);
        #endregion


        #region Ctor & Dtor

        public ContactsPageViewModel(INavigationService navigationService,
                                     IAppState appState,
                                     IContactServices contactServices,
                                     ILocalisationManager locManager,
                                     IPageDialogService dialogService)
            : base(navigationService, locManager)
        {
            _appState = appState;
            _contactServices = contactServices;
            _dialogService = dialogService;

            // The starting state is copied from the app state, and later changes arrive through
            // OnConnectivityChangedMessage.
            IsConnected = appState.IsConnected;

            items = new HasMoreCollectionViewModelBase<ContactInfoViewModel>();
            searchedItems = new HasMoreCollectionViewModelBase<ContactInfoViewModel>(new List<ContactInfoViewModel>());

            OpenCommand = new Command<object>(async contact => await OnOpenCommand(contact));
            // Adding is allowed only while connected, and this can-execute state is evaluated
            // again on each connectivity change.
            AddCommand = new Command(async obj => await OnAddCommand(), obj => IsConnected);
            RefreshCommand = new Command(async () => await LoadContactsAsync());
            OnLoadMoreCommand = new Command(async () => await LoadMoreContactsAsync(), () => CanLoadMore);

            // The empty string is the message key both here and in Destroy, so the two must stay
            // in step.
            MessagingCenter.Subscribe<object, DataReceivedMessage<List<ContactDto>>>(this, string.Empty, OnDataReceivedMessage);
            MessagingCenter.Subscribe<object, CultureChangedMessage>(this, string.Empty, OnCultureChanged);

            // Started without awaiting so the constructor returns at once, and the first load runs
            // on a pool thread.
            Task.Run(async () => await LoadContactsAsync());
        }

        protected override void OnConnectivityChangedMessage(object obj, ConnectivityChangedMessage mess)
        {
            base.OnConnectivityChangedMessage(obj, mess);
            RaisePropertyChanged(nameof(CanLoadMore));
            (AddCommand as Command)?.ChangeCanExecute();
        }

        private async Task LoadContactsAsync()
        {
            // If we are already busy processing, do nothing
            if (IsBusy) return;

            IsBusy = true;

            // A refresh restarts paging at page 0 on the collection currently shown, whether
            // search or full.
            Items.PageIndex = 0;

            // Load contacts from the service
            CanLoadMore = await _contactServices.GetContactsAsync(null, SearchText, 0, FetchAction.Refresh);

            // IsBusy is cleared here and again when the data message arrives, whichever comes
            // first.
            IsBusy = false;
        }

        private async Task LoadMoreContactsAsync()
        {
            // If we are already busy processing, do nothing
            if (IsBusy) return;

            IsBusy = true;

            // Moves to the next page before asking for it, so after the first page (index 0) this
            // requests index 1.
            Items.PageIndex += 1;

            // Load contacts from the service
            CanLoadMore = await _contactServices.GetContactsAsync(null, SearchText, Items.PageIndex, FetchAction.LoadMore);

            IsBusy = false;
        }


        private void OnDataReceivedMessage(object obj, DataReceivedMessage<List<ContactDto>> mess)
        {
            // A message without data still ends the busy state, so later loads are not blocked.
            if (mess == null || mess.Data == null)
            {
                IsBusy = false;
                return;
            }

            // View models are built on the calling thread, and only the collection changes are
            // posted to the main thread.
            var vms = mess.Data.Select(s => new ContactInfoViewModel(s)).ToList();

            Device.BeginInvokeOnMainThread(() =>
            {
                switch (mess.Action)
                {
                    // Search and Refresh both replace the whole collection of the active Items.
                    case FetchAction.Search:
                        Items.Data = new System.Collections.ObjectModel.ObservableCollection<ContactInfoViewModel>(vms);
                        break;

                    case FetchAction.Refresh:
                        // Sets the current ViewModels (searched or not)
                        Items.Data = new System.Collections.ObjectModel.ObservableCollection<ContactInfoViewModel>(vms);
                        break;

                    case FetchAction.LoadMore:
                        // LoadMore appends to the existing collection and keeps the earlier pages.
                        foreach (var vm in vms)
                        {
                            Items.Data.Add(vm);
                        }
                        break;
                }

                // Raised because Data may have been replaced by a new collection.
                RaisePropertyChanged(nameof(Items));
            });
            // Runs right after posting, possibly before the main-thread block has applied the
            // data.
            IsBusy = false;
        }

        private async Task OnOpenCommand(object obj)
        {
            // Expects the list view's tap event arguments. A tapped item that is not a
            // ContactInfoViewModel does nothing.
            if (!((obj as Syncfusion.ListView.XForms.ItemTappedEventArgs).ItemData is ContactInfoViewModel contact))
                return;

            var navigationParams = new NavigationParameters
                {
                    { "Contact", contact }
                };

            await _navigationService.NavigateAsync("ContactDetailPage", navigationParams);
        }

        private async Task OnAddCommand()
        {
            // An empty ContactInfoViewModel is passed so the detail page opens on a new contact,
            // under the same Contact key that OnOpenCommand uses.
            var navigationParams = new NavigationParameters
                {
                    { "Contact", new ContactInfoViewModel { } }
                };

            await _navigationService.NavigateAsync("ContactDetailPage", navigationParams);
        }


        /// <summary>
        /// Empty override, so culture messages cause no work in this view model.
        /// </summary>
        protected override void OnCultureChanged(object s, CultureChangedMessage ccm)
        {
        }

        public override void Destroy()
        {
            base.Destroy();

            // Unsubscribing here ends deliveries from both subscriptions made in the constructor.
            MessagingCenter.Unsubscribe<object, DataReceivedMessage<List<ContactDto>>>(this, string.Empty);
            MessagingCenter.Unsubscribe<object, CultureChangedMessage>(this, string.Empty);
        }

        #endregion
    }
}
