/*
 * Backs the page for writing or editing a post. On navigation it takes a PostViewModel under
 * "Post", works on a clone of it, and links the clone to one of the TargetChoices that the
 * constructor filtered by the current user's delegate type. Photos come from the Media plugin and
 * are added to the clone, and media are removed through DeleteMedia. Saving creates the post when
 * its Id is 0 and updates it otherwise, then goes back only when the service returned a result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;

using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Models.Common;

using Plugin.Media;
using Plugin.Media.Abstractions;

using Prism.Navigation;

using Victoria.DelegateApp.Portable.Interfaces;

using Xamarin.Forms;
using System.ComponentModel.DataAnnotations;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class PostPageViewModel : ViewModelBase
    {
        #region Fields

        readonly INewsServices _newsServices;
        readonly IAppState _appState;

        private readonly ILocalisationManager _locManager;

        #endregion

        #region Properties

        ICommand saveNewPostCommand;
        public ICommand SaveNewPostCommand
        {
            get { return saveNewPostCommand; }
            set { SetProperty(ref saveNewPostCommand, value); }
        }

        ICommand pickMediaCommand;
        public ICommand PickMediaCommand
        {
            get { return pickMediaCommand; }
            set { SetProperty(ref pickMediaCommand, value); }
        }
        ICommand takeMediaCommand;
        public ICommand TakeMediaCommand
        {
            get { return takeMediaCommand; }
            set { SetProperty(ref takeMediaCommand, value); }
        }
        ICommand deleteMediaCommand;
        public ICommand DeleteMediaCommand
        {
            get { return deleteMediaCommand; }
            set { SetProperty(ref deleteMediaCommand, value); }
        }


        PostViewModel post;
        public PostViewModel Post
        {
            get { return post; }
            set { SetProperty(ref post, value); }
        }

        bool canPublish;
        public bool CanPublish
        {
            get { return canPublish; }
            set { SetProperty(ref canPublish, value); }
        }


        public List<TargetChoice> TargetChoices { get; set; }

        /// <summary>
        /// True only with two or more choices; when TargetChoices is null, the lifted comparison
        /// null &gt; 1 is false.
        /// </summary>
        public bool MustShowTargets
        {
            get { return TargetChoices?.Count > 1; }
        }

        /// <summary>
        /// Hidden only for users whose delegate type is Delegate, and it reads the current user
        /// each time it is evaluated.
        /// </summary>
        public bool MustShowPushToggle
        {
            get { return _appState.UserInfo.Current.DelegateType != DelegateType.Delegate; }
        }

        #endregion

        #region Ctor

        public PostPageViewModel(INavigationService navigationService, INewsServices newsServices, IAppState appState, ILocalisationManager locManager)
            : base(navigationService, locManager)
        {
            _newsServices = newsServices;
            _appState = appState;
            _locManager = locManager;

            IsConnected = appState.IsConnected;

            // The commands wrap the methods below, and DeleteMediaCommand receives the media item
            // as its command parameter.
            PickMediaCommand = new Command(async _ => await PickMedia());
            SaveNewPostCommand = new Command(async _ => await SaveNewPost());
            DeleteMediaCommand = new Command<PostMediaViewModel>(media => DeleteMedia(media));

            // Offers only the choices for the current user's delegate type; OnCultureChanged
            // repeats the same filter.
            TargetChoices = _appState.TargetChoices.Where(w => w.DelegateType == appState.UserInfo.Current.DelegateType).ToList();
            RaisePropertyChanged("MustShowTargets");
        }

        #endregion

        #region Methods

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Post"))
            {

                Post = parameters.GetValue<PostViewModel>("Post");
                // Edits go to a copy, so the caller's instance and its media list are not changed
                // by this page.
                Post = Post.Clone();
                // When no choice matches the post's TargetId, Target becomes null, and the Target
                // setter then leaves TargetId and TargetLabel as they were.
                Post.Target = TargetChoices.FirstOrDefault(f => f.Id == Post.TargetId);
                // Id 0 marks a new post; e.g. Id 0 gives the "Global_NewPost" title and Id 12
                // gives "Global_EditPost".
                Title = Post?.Id == 0 ? _locManager["Global_NewPost"] : _locManager["Global_EditPost"];
            }
        }

        protected override void OnConnectivityChangedMessage(object obj, ConnectivityChangedMessage mess)
        {
            base.OnConnectivityChangedMessage(obj, mess);
            RaisePropertyChanged("CanPublish");
        }

        public async Task TakeMedia()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                // Without a usable camera the method returns quietly and shows no message.
                return;
            }

            // With PhotoSize.MaxWidthHeight the photo is scaled so that its longer side is at most
            // 1000 pixels, e.g. 4000x3000 becomes 1000x750. It is saved at JPEG quality 92 and
            // also to the device album.
            MediaFile file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "Victoria",
                Name = "picture.jpg",
                SaveToAlbum = true,
                AllowCropping = true,
                DefaultCamera = CameraDevice.Rear,
                MaxWidthHeight = 1000,
                PhotoSize = PhotoSize.MaxWidthHeight,
                CompressionQuality = 92
            });
            if (file == null)
                return;

            AddPhoto(file);
        }

        public async Task PickMedia()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                return;
            }

            // Uses the same size and quality limits as TakeMedia, but the picked file is not saved
            // to an album.
            MediaFile file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                MaxWidthHeight = 1000,
                CompressionQuality = 92,
                ModalPresentationStyle = MediaPickerModalPresentationStyle.FullScreen,
                PhotoSize = PhotoSize.MaxWidthHeight
            });

            if (file == null)
                return;

            AddPhoto(file);
        }

        /// <summary>Adds the photo to the post, then closes the file and its stream.</summary>
        private void AddPhoto(MediaFile file)
        {
            using (file)
            using (var stream = file.GetStream())
            {
                // AddMedia copies the bytes into memory before it returns, so the stream and the
                // file can be closed when the using blocks end.
                Post.AddMedia(StorageContainerType.Images, file.Path, stream);
            }
        }

        private async Task SaveNewPost()
        {
            try
            {
                // A post needs content that is not whitespace or at least one media not marked
                // deleted; otherwise the command does nothing.
                if (!string.IsNullOrWhiteSpace(Post.Content) || Post.HasMedias)
                {
                    UserDialogs.Instance.ShowLoading(_locManager["Message_Publishing"], MaskType.Clear);

                    PostDto result = null;
                    try
                    {
                        // Id 0 means the post has not been stored yet, so it is created; any other
                        // Id updates the existing post.
                        if (Post.Id == 0)
                            result = await _newsServices.CreatePostAsync(Post);
                        else
                            result = await _newsServices.UpdatePostAsync(Post);
                    }
                    catch (Exception ex)
                    {
                        // When the service call fails, the error toast is shown and result stays
                        // null, so the page stays open for another try.
                        UserDialogs.Instance.Toast(new ToastConfig(Loc["Message_GenericErrorMessage"]));
                    }
                    finally
                    {
                        // Runs on success and on failure, so the loading overlay shown above is
                        // removed in both cases.
                        UserDialogs.Instance.HideLoading();
                    }

                    if (result != null)
                    {
                        if (result.IsPushJustSent)
                        {
                            // PushCount is passed as the format argument of the localized
                            // "Message_PushFeedback" text, and the toast shows for five seconds at
                            // the top.
                            var toastConfig = new ToastConfig(string.Format(Loc["Message_PushFeedback"], result.PushCount))
                            {
                                Duration = TimeSpan.FromSeconds(5),
                                Position = ToastPosition.Top,
                                MessageTextColor = Color.White,
                                BackgroundColor = Color.Red
                            };
                            UserDialogs.Instance.Toast(toastConfig);
                        }

                        // Reached only with a result, so the page closes only after a create or
                        // update has returned.
                        await _navigationService.GoBackAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Toast(new ToastConfig(Loc["Message_GenericErrorMessage"]));
            }
        }

        public void DeleteMedia(PostMediaViewModel media)
        {
            // New media are dropped from the post and stored ones are only flagged as deleted, as
            // PostViewModel.RemoveMedia does.
            Post.RemoveMedia(media);
        }
        #endregion

        #region Events

        protected override void OnCultureChanged(object s, CultureChangedMessage ccm)
        {
            base.OnCultureChanged(s, ccm);
            // After the base handling, the list is rebuilt with the same delegate-type filter as
            // the constructor.
            TargetChoices = _appState.TargetChoices.Where(w => w.DelegateType == _appState.UserInfo.Current.DelegateType).ToList();
        }
        #endregion
    }
}
