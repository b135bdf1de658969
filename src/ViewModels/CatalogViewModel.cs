/*
 * Drives a paged article catalogue screen. It keeps a fixed, localised category list, asks
 * ICatalogServices for pages of articles, and fills the bound list from DataReceivedMessage
 * notifications received over MessagingCenter rather than from the service call's return value.
 * There are two paged collections, one for search and one for browsing, and Items exposes
 * whichever matches IsSearchMode. Selecting a category marks it and starts a refresh, while the
 * load-more command asks for the next page and its results are appended. IsBusy keeps loads from
 * overlapping, and CanLoadMore also depends on connectivity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using System.Windows.Input;

using Victoria.DelegateApp.Portable.Interfaces;

using Prism.Navigation;
using Victoria.DelegateApp.Portable.ViewModels.Common;
using Syncfusion.ListView.XForms;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Models.Dto;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class CatalogViewModel : ViewModelBase
    {
        private readonly IViewModelsFactory _factory;
        private readonly ICatalogServices _catalogServices;
        private HasMoreCollectionViewModelBase<ArticleViewModel> searchedItems;
        private HasMoreCollectionViewModelBase<ArticleViewModel> items;
        private ICommand onLoadMoreCommand;
        private bool canLoadMore;
        private ICommand refreshCommand;
        private ICommand setViewModeCommand;
        private ICommand onArticleTapCommand;
        private CatalogViewMode viewMode;
        private ObservableCollection<ArticleCategoryViewModel> categories;
        private bool isSearchBarVisible = true;
        private bool isModalVisible = true;
        private string searchText;
        private ArticleViewModel selectedArticle;
        private ArticleCategoryViewModel selectedCategory;

        public HasMoreCollectionViewModelBase<ArticleViewModel> Items
        {
            // Both getter and setter decide by IsSearchMode at the moment of the call. With
            // SearchText non-empty, every read, PageIndex change and data update goes to
            // searchedItems; otherwise it goes to items.
            get { return IsSearchMode ? searchedItems : items; }
            set
            {
                if (IsSearchMode)
                    SetProperty(ref searchedItems, value);
                else
                    SetProperty(ref items, value);
            }
        }
        public ICommand OnLoadMoreCommand
        {
            get { return onLoadMoreCommand; }
            set { SetProperty(ref onLoadMoreCommand, value); }
        }
        public bool CanLoadMore
        {
            // A true flag from the last fetch reads as false while offline.
            // OnConnectivityChangedMessage raises this property so bindings recheck it.
            get { return canLoadMore && IsConnected; }
            set { SetProperty(ref canLoadMore, value); }
        }
        public ICommand RefreshCommand
        {
            get { return refreshCommand; }
            set { SetProperty(ref refreshCommand, value); }
        }
        public ICommand SetViewModeCommand
        {
            get { return setViewModeCommand; }
            set { SetProperty(ref setViewModeCommand, value); }
        }
        public ICommand OnArticleTapCommand
        {
            get { return onArticleTapCommand; }
            set { SetProperty(ref onArticleTapCommand, value); }
        }


        public bool IsSearchBarVisible
        {
            get { return isSearchBarVisible; }
            set { SetProperty(ref isSearchBarVisible, value); }
        }
        public bool IsModalVisible
        {
            get { return isModalVisible; }
            set { SetProperty(ref isModalVisible, value); }
        }
        public CatalogViewMode ViewMode
        {
            get { return viewMode; }
            set
            {
                SetProperty(ref viewMode, value);
                // IsListingMode is derived from this value, so it is announced here as well.
                RaisePropertyChanged(nameof(IsListingMode));
            }
        }
        public bool IsListingMode => ViewMode == CatalogViewMode.Listing;

        public ObservableCollection<ArticleCategoryViewModel> Categories
        {
            get { return categories; }
            set { SetProperty(ref categories, value); }
        }
        public string SearchText
        {
            get { return searchText; }
            set
            {
                SetProperty(ref searchText, value);
                // IsSearchMode is derived from this text, so going from empty to non-empty also
                // switches which collection Items returns.
                RaisePropertyChanged(nameof(IsSearchMode));
            }
        }
        public ArticleViewModel SelectedArticle
        {
            get { return selectedArticle; }
            set { SetProperty(ref selectedArticle, value); }
        }
        public ArticleCategoryViewModel SelectedCategory
        {
            get { return selectedCategory; }
            set
            {
                // Offline, the selection is locked once a category is set. The null check lets the
                // constructor pick the first category even without a connection. A rejected value
                // is dropped silently and no property change is raised.
                if (IsConnected || selectedCategory == null)
                {

                    SetProperty(ref selectedCategory, value);
                    SetSelectedFlags();
                }
            }
        }
        public bool IsSearchMode => !string.IsNullOrEmpty(SearchText);
        public int SelectedGenre { get; set; }

        public CatalogViewModel(INavigationService navigationService,
                                ILocalisationManager locManager,
                                IAppState appState,
                                IViewModelsFactory factory,
                                ICatalogServices catalogServices)
            : base(navigationService, locManager)
        {
            _factory = factory;
            _catalogServices = catalogServices;

            IsConnected = appState.IsConnected;
            items = new HasMoreCollectionViewModelBase<ArticleViewModel>();
            searchedItems = new HasMoreCollectionViewModelBase<ArticleViewModel>();

            OnArticleTapCommand = new Command(async (obj) => await OnArticleTappedAsync(obj));
            SetViewModeCommand = new Command((viewMode) => OnSetViewMode(viewMode));
            RefreshCommand = new Command(async () => await LoadArticlesAsync());

            // Its CanExecute reads CanLoadMore, which is false while offline.
            onLoadMoreCommand = new Command(async () => await LoadMoreArticlesAsync(), () => CanLoadMore);

            ViewMode = CatalogViewMode.Listing;
            InitCategories();
            // This goes through the setter, which calls SetSelectedFlags and so starts a first
            // load on a background thread.
            SelectedCategory = Categories.First();
            IsModalVisible = false;

            // Subscribe to data received message
            MessagingCenter.Subscribe<object, DataReceivedMessage<List<ArticleDto>>>(this, string.Empty, OnDataReceivedMessage);

            // If the load started by the selection is still running, the IsBusy check makes this
            // second call return at once.
            Task.Run(async () => await LoadArticlesAsync());
        }

        #region -- Overrides --

        protected override void OnCultureChanged(object obj, CultureChangedMessage mess)
        {
            base.OnCultureChanged(obj, mess);
            // InitCategories builds new category objects with freshly localised names. The backing
            // field is then set directly, which skips the setter's connectivity check and the
            // reload in SetSelectedFlags, and SelectedCategory is announced by hand.
            InitCategories();
            // The selection moves to the same category in the new list.
            selectedCategory = Categories.FirstOrDefault(f => f.Id == selectedCategory?.Id);
            if (selectedCategory != null)
            {
                selectedCategory.IsSelected = true;
            }
            RaisePropertyChanged(nameof(SelectedCategory));
        }

        protected override void OnConnectivityChangedMessage(object obj, ConnectivityChangedMessage mess)
        {
            base.OnConnectivityChangedMessage(obj, mess);
            RaisePropertyChanged(nameof(CanLoadMore));
        }

        #endregion

        #region -- Private helpers --

        /// <summary>
        /// Entries are sorted by Index. OrderBy is stable, so entries with equal Index keep the
        /// order they are listed in. The first entry after sorting is the one the constructor
        /// selects.
        /// </summary>
        private void InitCategories()
        {
            var cats = new List<ArticleCategoryViewModel>
            {
                new ArticleCategoryViewModel(0, 0, Loc["Category_0"]),
                new ArticleCategoryViewModel(100, 1, Loc["Category_100"]),
                new ArticleCategoryViewModel(11, 7, Loc["Category_11"]),
                new ArticleCategoryViewModel(1, 8, Loc["Category_1"]),
                new ArticleCategoryViewModel(3, 8, Loc["Category_3"]),
                new ArticleCategoryViewModel(2, 5, Loc["Category_2"]),
                new ArticleCategoryViewModel(4, 4, Loc["Category_4"]),
                new ArticleCategoryViewModel(6, 3, Loc["Category_6"]),
                new ArticleCategoryViewModel(7, 4, Loc["Category_7"]),
                new ArticleCategoryViewModel(9, 2, Loc["Category_9"]),
                new ArticleCategoryViewModel(10, 6, Loc["Category_10"]),
            };

            Categories = new ObservableCollection<ArticleCategoryViewModel>(cats.OrderBy(o => o.Index));
        }

        /// <summary>
        /// Refreshes the current collection from page 0. The returned bool only sets CanLoadMore;
        /// the articles arrive through OnDataReceivedMessage as a Refresh action, which replaces
        /// Items.Data. For example, Id 3 is sent as catId null with type 3, Id 11 as catId 11 with
        /// type null, and Id 0 unchanged as 0.
        /// </summary>
        private async Task LoadArticlesAsync()
        {
            // A call made while a load runs is dropped, not queued.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            var catId = SelectedCategory?.Id;
            short? type = null;

            // Categories with id 3 and 1 are passed to the server as a type instead of a category id
            if (catId.HasValue && catId.Value == 3)
            {
                catId = null;
                type = 3;
            }
            if (catId.HasValue && catId.Value == 1)
            {
                catId = null;
                type = 1;
            }

            Items.PageIndex = 0;

            CanLoadMore = await _catalogServices.GetArticlesAsync(catId, type, SearchText, pageIndex: 0, fetchAction: FetchAction.Refresh);
            IsBusy = false;
        }

        /// <summary>
        /// Requests the next page with FetchAction.LoadMore, whose results OnDataReceivedMessage
        /// appends. The category-to-type mapping is the same as in LoadArticlesAsync.
        /// </summary>
        private async Task LoadMoreArticlesAsync()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            var catId = SelectedCategory?.Id;
            short? type = null;

            // Categories with id 3 and 1 are passed to the server as a type instead of a category id
            if (catId.HasValue && catId.Value == 3)
            {
                catId = null;
                type = 3;
            }
            if (catId.HasValue && catId.Value == 1)
            {
                catId = null;
                type = 1;
            }

            // The index advances before the request. After a refresh at 0, the first load-more
            // asks for page 1 and the next for page 2.
            Items.PageIndex = Items.PageIndex + 1;

            CanLoadMore = await _catalogServices.GetArticlesAsync(catId, type, SearchText, pageIndex: Items.PageIndex, fetchAction: FetchAction.LoadMore);
            IsBusy = false;
        }

        /// <summary>
        /// Article view models are built on the message's thread, and only the changes to
        /// Items.Data are posted to the main thread. Search and Refresh replace the collection,
        /// LoadMore appends to the existing one, and any other action leaves it unchanged but still
        /// raises Items.
        /// </summary>
        private void OnDataReceivedMessage(object obj, DataReceivedMessage<List<ArticleDto>> mess)
        {
            var vms = mess.Data.Select(s => _factory.CreateArticleViewModel(s)).ToList();
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (mess.Action)
                {
                    case FetchAction.Search:
                        Items.Data = new ObservableCollection<ArticleViewModel>(vms);
                        break;
                    case FetchAction.Refresh:
                        Items.Data = new ObservableCollection<ArticleViewModel>(vms);
                        break;
                    case FetchAction.LoadMore:
                        foreach (var vm in vms)
                        {
                            Items.Data.Add(vm);
                        }
                        break;
                }
                RaisePropertyChanged(nameof(Items));
            });
            // Runs on the message's thread right after posting, independent of when the posted
            // update runs.
            IsBusy = false;
        }

        /// <summary>
        /// The parameter's text is parsed as a short and cast to CatalogViewMode, so "1" gives the
        /// member with value 1.
        /// </summary>
        public void OnSetViewMode(object viewMode)
        {
            ViewMode = (CatalogViewMode)Int16.Parse(viewMode.ToString());
        }

        public async Task OnArticleTappedAsync(object obj)
        {
            // If ItemData is not an ArticleViewModel, the method ends. Otherwise the article is
            // stored in SelectedArticle and passed to ArticleDetailPage under the "article" key.
            var vm = (obj as ItemTappedEventArgs).ItemData as ArticleViewModel;
            if (vm == null)
                return;

            var navParams = new NavigationParameters { { "article", vm } };
            SelectedArticle = vm;
            await _navigationService.NavigateAsync("ArticleDetailPage", navParams);
        }

        /// <summary>
        /// Clears IsSelected on every other category, marks the chosen one and reloads on a
        /// background thread. A null selection changes nothing and loads nothing.
        /// </summary>
        private void SetSelectedFlags()
        {
            if (SelectedCategory != null)
            {
                Categories.Where(s => s.Id != SelectedCategory.Id).ToList().ForEach(i => i.IsSelected = false);
                SelectedCategory.IsSelected = true;

                Task.Run(async () => await LoadArticlesAsync());
            }
        }

        #endregion
    }
}
