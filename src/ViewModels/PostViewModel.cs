/*
 * Holds one post's data and bindable state for display and editing. Media live in InternalMedias,
 * while Medias and HasMedias expose only the entries not flagged deleted. AddMedia and RemoveMedia
 * change that list and then raise both names, because Medias returns a fresh filtered copy that
 * bindings must read again. Comments work the same way through AddNewComment and DeleteComment,
 * which also update HasComments and CommentsHeight. Clone produces a copy for editing that has its
 * own media list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Models.Common;
using Prism.Mvvm;
using Xamarin.Forms;



namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class PostViewModel : BindableBase
    {
        /// <summary>
        /// The underlying list, which includes entries flagged IsDeleted; it is assigned through
        /// the Medias setter, which raises changes for Medias and HasMedias.
        /// </summary>
        public ObservableCollection<PostMediaViewModel> InternalMedias;

        public int Id { get; set; }

        DateTime publishDate;
        public DateTime PublishDate
        {
            get { return publishDate; }
            set { SetProperty(ref publishDate, value); }
        }

        DateTime lastUpdateDate;
        public DateTime LastUpdateDate
        {
            get { return lastUpdateDate; }
            set { SetProperty(ref lastUpdateDate, value); }
        }

        public int AuthorId { get; set; }
        public DelegateType AuthorType { get; set; }

        PostItemCategory category;
        public PostItemCategory Category
        {
            get { return category; }
            set
            {
                SetProperty(ref category, value);
                RaisePropertyChanged("CategoryColor");
            }
        }

        public NewsViewModel ParentViewModel { get; set; }


        string authorName;
        public string AuthorName
        {
            get { return authorName; }
            set { SetProperty(ref authorName, value); }
        }

        string profilePicture;
        public string ProfilePicture
        {
            get { return profilePicture; }
            set { SetProperty(ref profilePicture, value); }
        }

        string challengeUserProfilePicture;
        public string ChallengeUserProfilePicture
        {
            get { return challengeUserProfilePicture; }
            set { SetProperty(ref challengeUserProfilePicture, value); }
        }

        bool isPushEnabled;
        public bool IsPushEnabled
        {
            get { return isPushEnabled; }
            set { SetProperty(ref isPushEnabled, value); }
        }

        bool isPushSent;
        public bool IsPushSent
        {
            get { return isPushSent; }
            set { SetProperty(ref isPushSent, value); }
        }
        public int PushCount { get; set; }

        public string AlertMessage { get; set; } = "";

        string content;
        public string Content
        {
            get { return content; }
            set { SetProperty(ref content, value); }
        }

        DateTime lastModificationDate;
        public DateTime LastModificationDate
        {
            get { return lastModificationDate; }
            set
            {
                SetProperty(ref lastModificationDate, value);
                RaisePropertyChanged("ElapsedTime");
            }
        }

        public ObservableCollection<PostMediaViewModel> Medias
        {
            // Returns a new filtered collection on each read, so adding to the result does not
            // reach InternalMedias; changes go through AddMedia and RemoveMedia.
            get { return new ObservableCollection<PostMediaViewModel>(InternalMedias.Where(w => !w.IsDeleted)); }
            set
            {
                SetProperty(ref InternalMedias, value);
                RaisePropertyChanged("HasMedias");
            }
        }

        int challengeId;
        public int ChallengeId
        {
            get { return challengeId; }
            set { SetProperty(ref challengeId, value); }
        }

        string challengeName;
        public string ChallengeName
        {
            get { return challengeName; }
            set { SetProperty(ref challengeName, value); }
        }

        public string ElapsedTime
        {
            get
            {

                // Counts whole minutes since LastUpdateDate in local time; e.g. 59.9 minutes
                // becomes 59.
                var minutes = Math.Floor((DateTime.Now - LastUpdateDate).TotalMinutes);


                // "fr" selects the French wording, and any other language, including null, falls
                // to the default branch.
                switch (App.CurrentLanguage)
                {
                    case "fr":
                        // The thresholds are under 1 minute, under 60 minutes, under 1440 minutes
                        // (one day), and otherwise months of 30 days; e.g. 150 minutes gives
                        // Math.Floor(2.5) = 2 hours, and 50,000 minutes gives Math.Floor(1.16) = 1
                        // month.
                        if (minutes < 1)
                            return string.Format("A l'instant");
                        else if (minutes < 60)
                            return string.Format("{0} minutes", minutes);
                        else if (minutes < 60 * 24)
                            return string.Format("{0} heures", Math.Floor(minutes / 60));
                        else
                            return string.Format("{0} mois", Math.Floor(minutes / 60 / 24 / 30));

                    default:
                        // Uses the same thresholds and arithmetic as the French branch, with its
                        // own wording.
                        if (minutes < 1)
                            return string.Format("Nu");
                        else if (minutes < 60)
                            return string.Format("{0} minute(n)", minutes);
                        else if (minutes < 60 * 24)
                            return string.Format("{0} uren", Math.Floor(minutes / 60));
                        else
                            return string.Format("{0} maand(en)", Math.Floor(minutes / 60 / 24 / 30));

                }
            }
        }


        public Color CategoryColor
        {
            get
            {
                // Only Alert gets its own hex color; News, Challenge and any other value give
                // white.
                switch (Category)
                {
                    case PostItemCategory.News:
                        return Color.White;
                    case PostItemCategory.Challenge:
                        return Color.White;
                    case PostItemCategory.Alert:
                        return Color.FromHex("FFACB1");
                    default:
                        return Color.White;
                }
            }
        }

        public bool IsNews
        {
            get { return Category == PostItemCategory.News; }
        }

        public bool IsChallenge
        {
            get { return Category == PostItemCategory.Challenge; }
        }

        public bool IsAlert
        {
            get { return Category == PostItemCategory.Alert; }
            // Setting false always makes the post News, so a Challenge post that is set to false
            // becomes News.
            set { Category = value ? PostItemCategory.Alert : PostItemCategory.News; }
        }

        public bool HasComments { get { return Comments.Count > 0; } }
        public bool HasLikes { get { return Likes > 0; } }

        /// <summary>
        /// Counts only media not flagged deleted, because it goes through Medias.
        /// </summary>
        public bool HasMedias { get { return Medias != null && Medias.Count > 0; } }

        public bool IsMoreVisible
        {
            // CanEdit and CanDelete are plain auto-properties without change notification.
            get { return CanEdit || CanDelete; }
        }



        ObservableCollection<PostCommentViewModel> comments;
        public ObservableCollection<PostCommentViewModel> Comments
        {
            get { return comments; }
            set
            {
                SetProperty(ref comments, value);
                RaisePropertyChanged("FilteredComments");
                RaisePropertyChanged("CommentsHeight");
            }
        }

        public double CommentsHeight
        {
            // Each comment is given 70; e.g. 3 comments give 210.
            get { return Comments.Count * 70; }
        }

        int likes;
        public int Likes
        {
            get { return likes; }
            set
            {
                SetProperty(ref likes, value);
                RaisePropertyChanged("HasLikes");
            }
        }

        bool isPersonalLike;
        public bool IsPersonalLike
        {
            get { return isPersonalLike; }
            set { SetProperty(ref isPersonalLike, value); }
        }

        /// <summary>
        /// The Target setter normally updates TargetId and TargetLabel and raises their changes
        /// itself, since they have no notifying setters.
        /// </summary>
        public short TargetId { get; set; }

        public string TargetLabel { get; set; }
        TargetChoice target;

        public TargetChoice Target
        {
            get { return target; }
            set
            {
                SetProperty(ref target, value);
                // A null target is stored but leaves TargetId and TargetLabel unchanged.
                if (target != null)
                {
                    TargetId = target.Id;
                    RaisePropertyChanged("TargetId");
                    TargetLabel = target.DisplayName;
                    RaisePropertyChanged("TargetLabel");
                }
            }
        }

        public ObservableCollection<PostCommentViewModel> FilteredComments
        {
            // Takes only the first three comments; AddNewComment inserts at index 0, so the
            // comment it adds is among them.
            get { return new ObservableCollection<PostCommentViewModel>(Comments.Take(3)); }
        }

        public bool CanEdit { get; set; }
        public bool CanDelete { get; set; }


        public PostViewModel()
        {
            // Goes through the Medias setter, so InternalMedias exists before AddMedia or the
            // Medias getter can run; new posts also default to News.
            Medias = new ObservableCollection<PostMediaViewModel>();
            Comments = new ObservableCollection<PostCommentViewModel>();
            Category = PostItemCategory.News;
        }

        public void AddMedia(StorageContainerType type, string path, Stream stream)
        {
            // Reads the caller's stream to its end and copies it, so the media owns its bytes and
            // the caller still owns the stream.
            var ms = new MemoryStream();
            stream.CopyTo(ms);

            // The media records this post's Id, which is 0 for a post not yet stored; Extension
            // keeps the dot, e.g. "picture.jpg" gives ".jpg".
            InternalMedias.Add(new PostMediaViewModel(Id)
            {
                Type = type,
                Extension = Path.GetExtension(path),
                MediaData = ms.ToArray(),
                IsNew = true
            });

            ms.Dispose();

            // Both names are raised here because no setter runs; bindings then read Medias again
            // and get a new filtered copy.
            RaisePropertyChanged("Medias");
            RaisePropertyChanged("HasMedias");
        }

        public void RemoveMedia(PostMediaViewModel media)
        {
            // Media added in this session (IsNew) are removed outright. Stored ones stay in
            // InternalMedias with IsDeleted set, so they drop out of Medias and HasMedias but
            // remain in the underlying list.
            if (media.IsNew)
            {
                InternalMedias.Remove(media);
            }
            else
            {
                media.IsDeleted = true;
            }
            RaisePropertyChanged("Medias");
            RaisePropertyChanged("HasMedias");
        }

        public void AddNewComment(PostCommentViewModel comment)
        {
            // New comments start in edit mode and at the top of the list.
            comment.IsEditing = true;
            comment.IsNew = true;
            Comments.Insert(0, comment);
            RaisePropertyChanged("Comments");
            RaisePropertyChanged("HasComments");
            RaisePropertyChanged("CommentsHeight");
        }

        public void DeleteComment(PostCommentViewModel comment)
        {
            // Remove returns false and changes nothing for a comment that is not in the list; the
            // notifications are raised either way.
            Comments.Remove(comment);
            RaisePropertyChanged("Comments");
            RaisePropertyChanged("HasComments");
            RaisePropertyChanged("CommentsHeight");
        }

        public PostViewModel Clone()
        {
            // The photos are copied, so that editing the copy leaves this post's photos as they are.
            var clone = (PostViewModel)this.MemberwiseClone();
            // MemberwiseClone shares every other reference, such as Comments, Target and
            // ParentViewModel, with the source post; only InternalMedias is replaced.
            clone.InternalMedias = new ObservableCollection<PostMediaViewModel>(InternalMedias.Select(m => m.Clone()));
            return clone;
        }

        public void Refresh()
        {
            // Makes bindings read these members again, including the computed Medias copy and
            // CommentsHeight, without changing any value.
            RaisePropertyChanged("Medias");
            RaisePropertyChanged("HasMedias");
            RaisePropertyChanged("Comments");
            RaisePropertyChanged("HasComments");
            RaisePropertyChanged("CommentsHeight");
            RaisePropertyChanged("IsPersonalLike");
            RaisePropertyChanged("Content");
        }
    }
}
