/*
 * Holds one comment under a post for display and inline editing: its text, author, likes, media
 * and a relative age. ElapsedTime turns the time since LastUpdateDate into French text when
 * App.CurrentLanguage is "fr" and into Dutch text otherwise, and is re-announced when
 * LastUpdateDate or PublishDate changes. BeginEdit and Reset work as a pair: BeginEdit saves the
 * current text, and Reset restores it and leaves edit mode. Likes added by LikeCommand change only
 * this object.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Victoria.DelegateApp.Portable.Infrastructure.Resources;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class PostCommentViewModel:BindableBase
    {
        private DateTime publishDate;
        private string authorName;
        private string comment;
        private string profilePicture;
        private int likes;
        private bool isEditing;
        private bool isNew;
        /// <summary>
        /// Saved by BeginEdit and restored by Reset. It is null until BeginEdit runs, so a Reset
        /// with no prior BeginEdit sets Comment to null.
        /// </summary>
        private string OriginalComment;
        private DateTime lastUpdateDate;
        private ObservableCollection<PostMediaViewModel> medias;
        private ICommand likeCommand;

        public int Id { get; set; }
        public int PostId { get; set; }
        public DateTime PublishDate { get => publishDate; set { SetProperty(ref publishDate, value); RaisePropertyChanged(nameof(ElapsedTime)); } }
        public string AuthorName { get => authorName; set => SetProperty(ref authorName,value); }
        public string Comment { get => comment; set => SetProperty(ref comment, value); }
        public string ProfilePicture { get => profilePicture; set => SetProperty(ref profilePicture, value); }
        public int Likes { get => likes; set { SetProperty(ref likes, value);RaisePropertyChanged(nameof(HasLikes)); } }
        public bool IsEditing { get => isEditing; set => SetProperty(ref isEditing, value); }
        public bool IsNew { get => isNew; set => SetProperty(ref isNew, value); }

        public string ElapsedTime {

            get {

                // Whole minutes since the last update, rounded down; a LastUpdateDate in the
                // future gives a negative count and falls into the first branch.
                var minutes = Math.Floor((DateTime.Now - LastUpdateDate).TotalMinutes);

                if (App.CurrentLanguage == "fr")
                {
                    if (minutes < 1)
                    {
                        return string.Format("A l'instant");
                    }
                    else if (minutes < 60)
                    {
                        return string.Format("{0} minutes", minutes);
                    }
                    else if (minutes < (24 * 60))
                    {
                        // Each unit is rounded down: 150 minutes gives 2 hours, and 3000 minutes
                        // gives 2 days (3000 / 60 / 24 ≈ 2.08). From 43200 minutes (30 days) on,
                        // months of 30 days are counted.
                        return string.Format("{0} heures", Math.Floor(minutes / 60));
                    }
                    else if (minutes < (30 * 24 * 60))
                    {
                        return string.Format("{0} jours", Math.Floor(minutes / 60 / 24));
                    }
                    else
                    {
                        return string.Format("{0} mois", Math.Floor(minutes / 60 / 24 / 30));
                    }
                }
                else
                {
                    if (minutes < 1)
                    {
                        return string.Format("Nu");
                    }
                    else if (minutes < 60)
                    {
                        return string.Format("{0} minute(n)", minutes);
                    }
                    else if (minutes < (24 * 60))
                    {
                        return string.Format("{0} uren", Math.Floor(minutes / 60));
                    }
                    else if (minutes < (30 * 24 * 60))
                    {
                        return string.Format("{0} dagen", Math.Floor(minutes / 60 / 24));
                    }
                    else
                    {
                        return string.Format("{0} maand(en)", Math.Floor(minutes / 60 / 24 / 30));
                    }
                }

            }
        }

        /// <summary>
        /// ElapsedTime reads this date, not PublishDate. It is not recalculated as time passes,
        /// only read again when a change is announced.
        /// </summary>
        public DateTime LastUpdateDate
        {
            get => lastUpdateDate; 
            set
            {
                SetProperty(ref lastUpdateDate, value);
                RaisePropertyChanged(nameof(ElapsedTime));
            }
        }
        
        public int AuthorId { get; set; }

        public bool HasMedias => medias != null && medias.Count > 0;
        public bool HasLikes => Likes > 0;
        public ObservableCollection<PostMediaViewModel> Medias { get => medias;
            set
            {
                SetProperty(ref medias, value);
                RaisePropertyChanged(nameof(HasMedias));
            }
        }

        public ICommand LikeCommand { get => likeCommand; set => SetProperty(ref likeCommand, value); }

        public bool CanEdit { get; set; }
        public bool CanDelete { get; set; }

        /// <summary>
        /// True when the comment sheet would offer at least one of edit or delete.
        /// </summary>
        public bool IsMoreVisible => CanEdit || CanDelete;

        public NewsViewModel ParentViewModel { get; set; }

        public PostCommentViewModel(int postId)
        {
            // A fresh comment is dated now, so its age first shows as under a minute.
            LastUpdateDate = DateTime.Now;
            PostId = postId;
            Medias = new ObservableCollection<PostMediaViewModel>();
            IsEditing = false;
            IsNew = false;
            // Only raises the local count; the Likes setter re-announces HasLikes.
            LikeCommand = new Command(() =>
            {
                Likes++;
            });
        }

        public void BeginEdit()
        {
            IsEditing = true;
            OriginalComment = Comment;
        }
        public void Reset()
        {
            IsEditing = false;
            // Clearing IsNew means the comment is treated as stored from then on, so a later
            // cancel reverts it instead of removing it.
            IsNew = false;
            Comment = OriginalComment;
        }
    }
}
