/*
 * Drives the news feed screen. It asks the news service for posts, and the posts come back later
 * as messages rather than as return values; each received post is turned into a PostViewModel
 * through the factory. Two lists are kept, the feed and the search results, and PostItems, with
 * every change made through it, points at whichever list SearchText selects. IsBusy is shared by
 * refresh, load-more and the data handler so that one fetch runs at a time. LastLoadedPostDate,
 * set when a page arrives, is the cursor for the next page, and post changes made elsewhere arrive
 * as messages and are applied to the active list on the main thread.
 */
using Acr.UserDialogs;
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
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Infrastructure.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class NewsViewModel : ViewModelBase
    {
        private readonly IAppState _appState;
        private readonly INewsServices _newsServices;
        private readonly IPageDialogService _dialogService;
        private readonly IViewModelsFactory _viewModelsFactory;

        private ICommand openMediasCommand;
        private ICommand saveNewPostCommand;
        private ICommand editPostCommand;
        private ICommand addNewCommentCommand;
        private ICommand refreshCommand;
        private ICommand likeCommand;
        private ICommand postMoreCommand;
        private ICommand saveCommentCommand;
        private ICommand cancelCommentCommand;
        private ICommand commentMoreCommand;
        /// <summary>
        /// Both lists live side by side, so search-mode reads and writes go to searchedItems only
        /// and leave the loaded feed untouched until SearchText is cleared.
        /// </summary>
        private ObservableCollection<PostViewModel> searchedItems;
        private ObservableCollection<PostViewModel> postItems;
        private string searchText;
        private ICommand onLoadMoreCommand;
        private bool canLoadMore;

        public ICommand OpenMediasCommand{get => openMediasCommand; set => SetProperty(ref openMediasCommand, value);}
        public ICommand SaveNewPostCommand { get => saveNewPostCommand; set => SetProperty(ref saveNewPostCommand, value); }
        public ICommand EditPostCommand { get => editPostCommand; set => SetProperty(ref editPostCommand, value); }
        public ICommand AddNewCommentCommand { get => addNewCommentCommand; set => SetProperty(ref addNewCommentCommand, value); }
        public ICommand RefreshCommand { get => refreshCommand; set => SetProperty(ref refreshCommand, value); }
        public ICommand LikeCommand { get => likeCommand; set => SetProperty( ref likeCommand, value); }
        public ICommand PostMoreCommand { get => postMoreCommand; set => SetProperty( ref postMoreCommand, value); }
        public ICommand SaveCommentCommand { get => saveCommentCommand; set => SetProperty( ref saveCommentCommand, value); }
        public ICommand CancelCommentCommand { get => cancelCommentCommand; set => SetProperty( ref cancelCommentCommand, value); }
        public ICommand CommentMoreCommand { get => commentMoreCommand; set => SetProperty( ref commentMoreCommand, value); }

        public ObservableCollection<PostViewModel> PostItems
        {
            // Each read and write of PostItems, including Add, Remove and Clear on the returned
            // collection, follows IsSearchMode at that moment, so code running after SearchText
            // changes works on the other list.
            get => IsSearchMode ? searchedItems : postItems;
            set
            {
                if (IsSearchMode)
                    SetProperty(ref searchedItems, value);
                else
                    SetProperty(ref postItems, value);
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                SetProperty(ref searchText, value);
                // IsSearchMode has no setter of its own, so its change is announced here whenever
                // SearchText changes, with PostItems, which then reads the other list.
                RaisePropertyChanged(nameof(IsSearchMode));
                RaisePropertyChanged(nameof(PostItems));
            }
        }

        public ICommand OnLoadMoreCommand { get => onLoadMoreCommand; set => SetProperty(ref onLoadMoreCommand, value); }
        /// <summary>
        /// The stored flag holds what the last fetch reported; the getter also requires
        /// IsConnected, so going offline hides load-more without losing that flag.
        /// </summary>
        public bool CanLoadMore { get => canLoadMore && IsConnected; set => SetProperty(ref canLoadMore, value); }

        /// <summary>
        /// Paging cursor: the oldest LastUpdateDate in the active list, or null while that list is
        /// empty.
        /// </summary>
        public DateTime? LastLoadedPostDate { get; private set; }
        public int LastNewsCountLoaded { get; private set; }
        public bool IsSearchMode => !string.IsNullOrEmpty(SearchText);

        public NewsViewModel(INavigationService navigationService, 
            IAppState appState, 
            INewsServices newsServices, 
            ILocalisationManager locManager, 
            IPageDialogService dialogService,
            IViewModelsFactory viewModelsFactory) : base(navigationService, locManager)
        {
            _appState = appState;
            _newsServices = newsServices;
            _dialogService = dialogService;
            _viewModelsFactory = viewModelsFactory;

            // Starts from the app-wide connectivity state; later changes arrive through
            // OnConnectivityChangedMessage.
            IsConnected = appState.IsConnected;

            postItems = new ObservableCollection<PostViewModel>();
            searchedItems = new ObservableCollection<PostViewModel>();

            // Commands that reach the network use IsConnected as their CanExecute, while opening
            // media and cancelling a comment stay available offline.
            EditPostCommand = new Command<PostViewModel>(async post => await EditPost(post), post => IsConnected);
            AddNewCommentCommand = new Command<PostViewModel>(post => AddNewComment(post), post => IsConnected);
            LikeCommand = new Command<PostViewModel>(async post => await OnLike(post), post => IsConnected);
            SaveCommentCommand = new Command<PostCommentViewModel>(async comment => await SaveComment(comment), comment => IsConnected); ;
            CancelCommentCommand = new Command<PostCommentViewModel>(comment => CancelComment(comment));
            RefreshCommand = new Command(async () => await OnRefreshAsync(FetchAction.Refresh), () => IsConnected);
            PostMoreCommand = new Command<PostViewModel>(async post => await OnPostMoreAsync(post), post => IsConnected);
            CommentMoreCommand = new Command<PostCommentViewModel>(async comment => await OnCommentMoreAsync(comment), comment => IsConnected);

            OpenMediasCommand = new Command<PostViewModel>(async post => await OnOpenMediasAsync(post));
            OnLoadMoreCommand = new Command(async()=> await LoadMorePostsAsync(),() => CanLoadMore);

            // The first refresh starts on a background thread and is not awaited, so the
            // constructor returns before any data arrives; the posts come in through the
            // DataReceivedMessage subscription below.
            Task.Run(async () => await OnRefreshAsync(FetchAction.Refresh));

            // Each subscription uses the same message name as the matching Unsubscribe call in
            // Destroy, and the two must match for the subscription to be removed.
            MessagingCenter.Subscribe<object, DataReceivedMessage<List<PostDto>>>(this, String.Empty, OnNewsDataReceivedMessage);
            MessagingCenter.Subscribe<object, PostUpdateMessage>(this, String.Empty, (o, mess) => OnPostChanged(o, mess));
            MessagingCenter.Subscribe<object, CultureChangedMessage>(this, String.Empty, OnCultureChanged);
        }

        protected override void OnConnectivityChangedMessage(object obj, ConnectivityChangedMessage mess)
        {
            base.OnConnectivityChangedMessage(obj, mess);
            // CanLoadMore depends on IsConnected but is not set here, so its change has to be
            // announced by hand.
            RaisePropertyChanged(nameof(CanLoadMore));
        }

        #region Async fetch

        private async Task LoadMorePostsAsync()
        {
            // Shares the IsBusy guard with OnRefreshAsync: a load-more request made while a
            // refresh runs is dropped, not queued.
            if (IsBusy)
                return;

            IsBusy = true;

            // Asks for posts older than the cursor with the LoadMore action, so the reply is
            // appended; the returned bool only says whether more pages may exist, and the posts
            // themselves arrive by message.
            CanLoadMore = await _newsServices.GetPosts(0, SearchText, LastLoadedPostDate, FetchAction.LoadMore);

            IsBusy = false;
        }

        #endregion Async fetch

        #region Refresh OnMessage

        private void OnNewsDataReceivedMessage(object obj, DataReceivedMessage<List<PostDto>> mess)
        {
            // The view models are built on the calling thread; only the collection changes below
            // are dispatched to the main thread, where bound collections must be changed.
            var vms = mess.Data.Select(s => _viewModelsFactory.CreatePostViewModel(this, s)).ToList();

            Device.BeginInvokeOnMainThread(() =>
            {
                // Search and Refresh replace the active list; which list that is depends on
                // SearchText when this block runs. LoadMore appends, and any other action leaves
                // the list as it is but still updates the cursor.
                switch (mess.Action)
                {
                    case FetchAction.Search:
                        PostItems = new ObservableCollection<PostViewModel>(vms);
                        break;

                    case FetchAction.Refresh:
                        PostItems = new ObservableCollection<PostViewModel>(vms);
                        break;

                    case FetchAction.LoadMore:
                        foreach (PostViewModel item in vms)
                            PostItems.Add(item);
                        break;

                    default:
                        break;
                }

                RaisePropertyChanged(nameof(PostItems));

                // OrderByDescending puts the newest first, so LastOrDefault takes the oldest: with
                // dates 10:00, 09:00 and 08:00 the cursor becomes 08:00. An empty list gives null.
                LastLoadedPostDate = PostItems.OrderByDescending(o => o.LastUpdateDate).LastOrDefault()?.LastUpdateDate;

                // Only once the paging date is set may a next page be asked for.
                IsBusy = false;
            });
        }

        /// <summary>
        /// A post already in the active list is updated or removed. An updated id not found in the
        /// feed (a new post) is inserted at index 0. The lookup runs before the main-thread dispatch.
        /// </summary>
        private void OnPostChanged(object obj, PostUpdateMessage mess)
        {
            // Only the active list is searched, so a post that sits only in the hidden list is not
            // updated or removed there.
            var post = PostItems.FirstOrDefault(f => f.Id == mess.PostDto.Id);

            Device.BeginInvokeOnMainThread(() =>
            {
                if (post != null)
                {
                    switch (mess.Action)
                    {
                        case FetchAction.UpdateItem:
                            post = _viewModelsFactory.UpdatePostViewModelWithDto(post, mess.PostDto);
                            return;

                        case FetchAction.DeleteItem:
                            PostItems.Remove(post);
                            return;
                    }
                }
                else if (mess.Action == FetchAction.UpdateItem && !IsSearchMode)
                {
                    // While searching, an id that is not in the results is ignored rather than
                    // added to them.
                    PostItems.Insert(0, _viewModelsFactory.CreatePostViewModel(this, mess.PostDto));
                }
            });

            RaisePropertyChanged(nameof(PostItems));
        }

        #endregion Refresh OnMessage

        #region commands

        private async Task OnLike(PostViewModel post)
        {
            await _newsServices.CreateLikeAsync(post);
        }

        private async Task OnOpenMediasAsync(PostViewModel post)
        {
            // post may be null; the page then receives a null Medias value.
            var navParam = new NavigationParameters { { "Medias", post?.Medias } };
            await _navigationService.NavigateAsync("NewsMediasPage", navParam);
        }

        private async Task OnPostMoreAsync(PostViewModel post)
        {
            // The sheet always offers cancel; delete appears as the destructive choice and edit as
            // an extra option, each only when the post's CanDelete or CanEdit allows it.
            var config = new ActionSheetConfig()
            {
                Title = Loc[Strings.Message_WhatDoYouWantToDo],
                Cancel = new ActionSheetOption(Loc[Strings.Global_Cancel]),
                UseBottomSheet = true,
            };

            if (post.CanDelete)
                config.Destructive = new ActionSheetOption(Loc[Strings.Label_DeletePost], async () => await DeletePost(post)); ;

            if (post.CanEdit)
                config.Options.Add(new ActionSheetOption(Loc[Strings.Label_EditPost], async () => await EditPost(post)));

            // The sheet is shown without waiting; the chosen entry runs its callback later.
            UserDialogs.Instance.ActionSheet(config);

        }

        private async Task OnCommentMoreAsync(PostCommentViewModel comment)
        {
            // Same layout as the post sheet, but its edit entry switches the comment into inline
            // editing instead of opening a page.
            var config = new ActionSheetConfig()
            {
                Title = Loc[Strings.Message_WhatDoYouWantToDo],
                Cancel = new ActionSheetOption(Loc[Strings.Global_Cancel]),
                UseBottomSheet = true,
            };

            if (comment.CanDelete)
                config.Destructive = new ActionSheetOption(Loc[Strings.Label_DeleteComment], async () => await DeleteComment(comment)); 

            if (comment.CanEdit)
                config.Options.Add(new ActionSheetOption(Loc[Strings.Label_EditComment], () => EditComment(comment)));

            UserDialogs.Instance.ActionSheet(config);

        }

        private async Task OnRefreshAsync(FetchAction action)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            // In search mode the old results are cleared before the new request; the clear is
            // queued on the main thread and so may run after the request has started.
            if (IsSearchMode)
            {
                Device.BeginInvokeOnMainThread(() => PostItems.Clear());
            }

            // A null cursor asks for the newest posts; the action passed in decides whether the
            // reply replaces the list or is appended to it.
            CanLoadMore = await _newsServices.GetPosts(0, SearchText, null, action);

            IsBusy = false;
        }

        #endregion commands

        #region public methods

        private async Task EditPost(PostViewModel post)
        {
            // A null post means a new post, so the page gets a blank one from the factory; an
            // existing post is passed as its Clone().
            var navParam = new NavigationParameters { { "Post", post != null ? post.Clone() : _viewModelsFactory.CreatePostViewModel(this) } };
            await _navigationService.NavigateAsync("PostPage", navParam);
        }

        private async Task DeletePost(PostViewModel post)
        {
            var deleted = await _dialogService.DisplayAlertAsync(Loc[Strings.Message_DeletionAlert], Loc[Strings.Message_PostDeletionConfirmation], Loc[Strings.Global_Yes], Loc[Strings.Global_No]);

            // The service is called only on a Yes answer; the list is not touched here.
            if (deleted)
                await _newsServices.DeletePostAsync(post);
        }

        private void EditComment(PostCommentViewModel comment)
        {
            // BeginEdit saves the current text for CancelComment to restore. The parent post,
            // found by PostId in the active list, is then refreshed; if it is not in that list,
            // nothing is refreshed.
            comment.BeginEdit();

            var postToRefresh = PostItems.FirstOrDefault(f => f.Id == comment.PostId);

            postToRefresh?.Refresh();

        }

        private void CancelComment(PostCommentViewModel comment)
        {
            // A comment that was never saved is removed from its post; a stored one goes back to
            // the text saved by BeginEdit.
            if (comment.IsNew)
            {
                var postToRefresh = PostItems.FirstOrDefault(f => f.Id == comment.PostId);
                postToRefresh?.DeleteComment(comment);
            }
            else
            {
                comment.Reset();
            }
        }

        public void AddNewComment(PostViewModel post)
        {
            // A post holds at most one unsaved comment, so pressing again while one is open does
            // nothing.
            var hasNewCom = post.Comments.Any(a => a.IsNew);

            if (!hasNewCom)
            {
                post.AddNewComment(_viewModelsFactory.CreatePostCommentViewModel(this, post.Id));
            }
        }

        public async Task<PostCommentDto> SaveComment(PostCommentViewModel comment)
        {
            // Null or empty text makes no service call and returns null.
            if (!string.IsNullOrEmpty(comment.Comment))
            {
                PostCommentDto retDto = null;

                // Id 0 marks a comment not yet stored, so it is created; any other id is updated,
                // and the service's DTO is returned to the caller.
                if (comment.Id == 0)
                {
                    retDto = await _newsServices.CreateCommentAsync(comment);
                }
                else
                {
                    retDto = await _newsServices.UpdateCommentAsync(comment);
                }

                return retDto;
            }

            return null;
        }

        private async Task DeleteComment(PostCommentViewModel comment)
        {
            var deleted = await _dialogService.DisplayAlertAsync(Loc[Strings.Message_DeletionAlert], Loc[Strings.Message_CommentDeletionConfirmation], Loc[Strings.Global_Yes], Loc[Strings.Global_No]);

            if (deleted)
                await _newsServices.DeleteCommentAsync(comment);
        }
        #endregion public methods
        protected override void OnCultureChanged(object s, CultureChangedMessage ccm)
        {   

        }

        public override void Destroy()
        {
            // After these calls MessagingCenter stops delivering the three message types to this
            // instance.
            base.Destroy();
            MessagingCenter.Unsubscribe<object, DataReceivedMessage<List<PostDto>>>(this, String.Empty);
            MessagingCenter.Unsubscribe<object, PostUpdateMessage>(this, String.Empty);
            MessagingCenter.Unsubscribe<object, CultureChangedMessage>(this, String.Empty);
        }
    }
}
