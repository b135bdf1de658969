/*
 * Turns catalog and news-feed DTOs into their view models. Article details are mapped first, so
 * the article can pick its first detail and decide whether to offer a choice. A post is either
 * blank for the current user or filled by UpdatePostViewModelWithDto, which builds each media and
 * comment through the private builders. Every picture address goes through CombinePath, with a
 * base path read from the app configuration at the moment of the call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Models.Dto;
using Victoria.DelegateApp.Portable.ViewModels;

namespace Victoria.DelegateApp.Portable.Services
{
    /// <summary>
    /// Builds the item view models of the news feed and the catalog from their DTOs, with the
    /// picture addresses of the app's configuration.
    /// </summary>
    public class ViewModelsFactory : IViewModelsFactory
    {
        /// <summary>
        /// UserInfo.Current, AppConfig paths and TargetChoices are looked up on every build, so
        /// later calls see changes to them.
        /// </summary>
        private readonly IAppState _appState;

        public ViewModelsFactory(IAppState appState)
        {
            _appState = appState;
        }

        /// <summary>
        /// When Details is null, the article has an empty list, no SelectedDetail and
        /// MustShowDetails false. Otherwise the first detail is selected, and two or more details
        /// set MustShowDetails.
        /// </summary>
        public ArticleViewModel CreateArticleViewModel(ArticleDto dto)
        {
            // Comments is filled from the detail's Label, and StockDisplay is the Stock value
            // turned into text.
            var details = (dto.Details ?? new List<ArticleDetailDto>())
                .Select(d => new ArticleDetailViewModel
                {
                    Code = d.Code,
                    Label = d.Label,
                    Price = d.Price,
                    Stock = d.Stock,
                    StockDisplay = d.Stock.ToString(),
                    IsLsc = d.IsLSC,
                    IsInCatalog = d.IsInCatalog,
                    IsInCollection = d.IsInCollection,
                    IsSales = d.IsSales,
                    CatalogPage = d.CatalogPage,
                    ETA = d.ETA,
                    Comments = d.Label
                }).ToList();

            // PictureRef and PicturePath stay separate here and are never null. Unlike post
            // pictures, they are not combined into one address.
            return new ArticleViewModel
            {
                Code = dto.GroupCode,
                Label = dto.Label,
                Price = dto.Price,
                PictureRef = dto.PictureRef ?? string.Empty,
                PicturePath = _appState.AppConfig.ArticlePicturePath ?? string.Empty,
                IsTemporary = dto.IsTemporary,
                IsEngravable = dto.IsEngravable,
                Details = details,
                SelectedDetail = details.FirstOrDefault(),
                MustShowDetails = details.Count > 1
            };
        }

        /// <summary>
        /// Without a dto: a blank post by the current user, aimed at the first target of the
        /// user's role.
        /// </summary>
        public PostViewModel CreatePostViewModel(NewsViewModel parent, PostDto dto = null)
        {
            // ParentViewModel is set before the DTO is applied, because the comments built in
            // UpdatePostViewModelWithDto read post.ParentViewModel.
            var post = new PostViewModel { ParentViewModel = parent };

            if (dto != null)
            {
                return UpdatePostViewModelWithDto(post, dto);
            }

            // Current may be null. The author then gets id 0, the default DelegateType, a null
            // name and a null picture, because CombinePath returns a null file name unchanged.
            var current = _appState.UserInfo.Current;
            post.AuthorId = current?.DelegateId ?? 0;
            post.AuthorType = current?.DelegateType ?? default(DelegateType);
            post.AuthorName = current?.FullName;
            post.ProfilePicture = CombinePath(_appState.AppConfig.ProfileImagePath, current?.ProfileImage);
            // Each date reads DateTime.Now separately, in local time, so the three values can
            // differ by a few ticks.
            post.PublishDate = DateTime.Now;
            post.LastUpdateDate = DateTime.Now;
            post.LastModificationDate = DateTime.Now;
            // Target is null when TargetChoices is null or no choice has the user's DelegateType;
            // only the first match is used.
            post.Target = _appState.TargetChoices?.FirstOrDefault(f => f.DelegateType == current?.DelegateType);
            // A post created on the device can be edited and deleted before any server answer.
            post.CanEdit = true;
            post.CanDelete = true;
            return post;
        }

        /// <summary>
        /// Overwrites the mapped fields of the post in place, so it works for new view models and
        /// for refreshing ones already shown. Medias and Comments are replaced by new collections,
        /// not merged.
        /// </summary>
        public PostViewModel UpdatePostViewModelWithDto(PostViewModel post, PostDto dto)
        {
            post.Id = dto.Id;
            post.PublishDate = dto.PublishDate;
            post.LastUpdateDate = dto.LastUpdateDate;
            // LastModificationDate is also taken from LastUpdateDate, as in the blank path, where
            // both get the same moment.
            post.LastModificationDate = dto.LastUpdateDate;
            post.AuthorId = dto.AuthorId;
            post.AuthorName = dto.AuthorName;
            post.ProfilePicture = CombinePath(_appState.AppConfig.ProfileImagePath, dto.ProfilePicture);
            post.ChallengeId = dto.ChallengeId;
            post.ChallengeUserProfilePicture = CombinePath(_appState.AppConfig.ProfileImagePath, dto.ChallengeUserProfilePicture);
            // TypeId is cast to PostItemCategory unchecked, so a number with no named member still
            // becomes that number as the enum.
            post.Category = (PostItemCategory)dto.TypeId;
            post.Content = dto.Content;
            post.IsPushEnabled = dto.IsPushEnabled;
            post.IsPushSent = dto.IsPushSent;
            post.PushCount = dto.PushCount;
            post.Likes = dto.Likes;
            post.IsPersonalLike = dto.IsPersonalLike;
            post.CanEdit = dto.CanEdit;
            post.CanDelete = dto.CanDelete;
            post.TargetId = dto.TargetId;
            // TargetLabel is null when TargetChoices is null or no choice has this id; TargetId is
            // kept either way.
            post.TargetLabel = _appState.TargetChoices?.FirstOrDefault(f => f.Id == dto.TargetId)?.DisplayName;
            // A null media list becomes an empty collection, and each media carries this post's
            // id.
            post.Medias = new ObservableCollection<PostMediaViewModel>((dto.Medias ?? new List<PostMediaDto>())
                .Select(m => CreatePostMediaViewModel(dto.Id, m)));
            // Comments are sorted newest first; for example, comments published on the 1st, 3rd
            // and 2nd show as 3rd, 2nd, 1st. Each comment gets the post's parent and id.
            post.Comments = new ObservableCollection<PostCommentViewModel>((dto.Comments ?? new List<PostCommentDto>())
                .OrderByDescending(o => o.PublishDate)
                .Select(c => CreatePostCommentViewModel(post.ParentViewModel, dto.Id, c)));
            // Called last, so it runs on the fully updated post.
            post.Refresh();
            return post;
        }

        /// <summary>
        /// A new comment by the current user, not yet saved.
        /// </summary>
        public PostCommentViewModel CreatePostCommentViewModel(NewsViewModel parent, int postId)
        {
            // Fills only the author, picture and time. Id, Comment and Likes are left unset until
            // the comment is saved.
            var current = _appState.UserInfo.Current;
            return new PostCommentViewModel(postId)
            {
                ParentViewModel = parent,
                AuthorId = current?.DelegateId ?? 0,
                AuthorName = current?.FullName,
                ProfilePicture = CombinePath(_appState.AppConfig.ProfileImagePath, current?.ProfileImage),
                PublishDate = DateTime.Now
            };
        }

        /// <summary>
        /// Maps a comment from the server. Its media get the post's id, not the comment's id.
        /// </summary>
        private PostCommentViewModel CreatePostCommentViewModel(NewsViewModel parent, int postId, PostCommentDto dto)
        {
            return new PostCommentViewModel(postId)
            {
                ParentViewModel = parent,
                Id = dto.Id,
                PublishDate = dto.PublishDate,
                LastUpdateDate = dto.LastUpdateDate,
                AuthorId = dto.AuthorId,
                AuthorName = dto.AuthorName,
                ProfilePicture = CombinePath(_appState.AppConfig.ProfileImagePath, dto.ProfilePicture),
                Comment = dto.Content,
                Likes = dto.Likes,
                CanEdit = dto.CanEdit,
                CanDelete = dto.CanDelete,
                Medias = new ObservableCollection<PostMediaViewModel>((dto.Medias ?? new List<PostMediaDto>())
                    .Select(m => CreatePostMediaViewModel(postId, m)))
            };
        }

        private PostMediaViewModel CreatePostMediaViewModel(int postId, PostMediaDto dto)
        {
            // Extension keeps the leading dot, so photo.jpg gives .jpg, and a name without an
            // extension gives an empty string. MediaPath joins NewsBlobPath with the file name.
            var media = new PostMediaViewModel(postId)
            {
                Id = dto.Id,
                Type = (StorageContainerType)dto.TypeId,
                Extension = Path.GetExtension(dto.Filename),
                MediaPath = CombinePath(_appState.AppConfig.NewsBlobPath, dto.Filename),
                IsNew = false,
                IsLocal = false
            };

            // ImageId is set only when the file name without its extension parses as a GUID;
            // otherwise it keeps its default.
            if (Guid.TryParse(Path.GetFileNameWithoutExtension(dto.Filename), out Guid imageId))
            {
                media.ImageId = imageId;
            }

            return media;
        }

        /// <summary>
        /// A null or empty file name is returned as it is, so a missing picture stays missing. With
        /// no base path, the bare name is kept. Otherwise Path.Combine uses the platform separator,
        /// so base images with file a.png gives images/a.png.
        /// </summary>
        private static string CombinePath(string basePath, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            return string.IsNullOrEmpty(basePath) ? fileName : Path.Combine(basePath, fileName);
        }
    }
}
