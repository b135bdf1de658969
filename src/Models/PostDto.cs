/*
 * Defines the data for posts, their comments and their attached media. Each kind comes as an
 * editable update shape plus a fuller read shape that inherits from it. PostDto extends
 * PostDtoUpdate with identity, author, like, push and comment fields, and PostCommentDto extends
 * PostCommentDtoUpdate in the same way. PostMediaDtoUpdate adds a modified flag to PostMediaDto.
 * Every list property is created empty in a constructor, so new instances have a non-null Medias
 * and, for posts, a non-null Comments.
 */
using System;
using System.Collections.Generic;

namespace Victoria.DelegateApp.Portable.Models
{
    public class PostDtoUpdate
    {
        public DateTime PublishDate { get; set; }
        public string Content { get; set; }
        public short TypeId { get; set; }
        public short TargetId { get; set; }
        public bool IsPushEnabled { get; set; }
        public List<PostMediaDto> Medias { get; set; }

        /// <summary>
        /// Medias starts empty here; the base constructor runs before PostDto's own, so PostDto
        /// only has to create Comments.
        /// </summary>
        public PostDtoUpdate()
        {
            Medias = new List<PostMediaDto>();
        }
    }

    public class PostDto : PostDtoUpdate
    {
        public int Id { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public bool CanEdit { get; set; }
        public bool CanDelete { get; set; }
        public int AuthorId { get; set; }
        public string AuthorName { get; set; }
        public string ProfilePicture { get; set; }
        public int ChallengeId { get; set; }
        public string ChallengeUserProfilePicture { get; set; }
        public int Likes { get; set; }
        public bool IsPersonalLike { get; set; }
        public bool IsPushSent { get; set; }
        public bool IsPushJustSent { get; set; }
        public int PushCount { get; set; }
        public List<PostCommentDto> Comments { get; set; }

        public PostDto()
        {
            this.Comments = new List<PostCommentDto>();
        }

    }

    public class PostCommentDtoUpdate
    {
        public string Content { get; set; }
        public List<PostMediaDto> Medias { get; set; }

        public PostCommentDtoUpdate()
        {
            Medias = new List<PostMediaDto>();
        }
    }
    /// <summary>
    /// Inherits Medias and Content from the update shape. Unlike posts, PublishDate is declared in
    /// the read shape rather than in the update base, so a comment update carries no publish date.
    /// </summary>
    public class PostCommentDto : PostCommentDtoUpdate
    {
        public int Id { get; set; }
        public DateTime PublishDate { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public bool CanEdit { get; set; }
        public bool CanDelete { get; set; }
        public int AuthorId { get; set; }
        public string AuthorName { get; set; }
        public string ProfilePicture { get; set; }
        public int Likes { get; set; }
        public bool IsPersonalLike { get; set; }
    }

    public class PostMediaDto
    {
        public int Id { get; set; }
        public short TypeId { get; set; }
        public string Filename { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsNew { get; set; }
    }

    public class PostMediaDtoUpdate : PostMediaDto
    {
        public bool IsModified { get; set; }
    }
}
