using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;
using Victoria.DelegateApp.Portable.Dtos;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Models.Dto;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    /// <summary>
    /// The mobile API, relative to the API base of the user's context (e.g. "https://host/api").
    /// Paths start with "/": Refit keeps the path of the client's BaseAddress in front of them.
    /// </summary>
    public interface IApi
    {
        #region Profile

        [Get("/profile/{delegateId}")]
        Task<ProfileDto> GetProfileAsync(int delegateId);

        #endregion

        #region News

        /// <summary>
        /// Newest first. from, when given, asks for the posts last updated before that date.
        /// </summary>
        [Get("/delegates/{delegateId}/posts")]
        Task<PostsResponse> GetPosts(int delegateId, int categoryId, string query, [Query(Format = "o")] DateTime? from);

        [Multipart]
        [Post("/blobs")]
        Task<bool> UploadBlob([AliasAs("files")] IEnumerable<StreamPart> files);

        [Post("/posts")]
        Task<PostDto> CreatePost([Body] PostDtoUpdate post);

        [Put("/posts/{id}")]
        Task<PostDto> UpdatePost(int id, [Body] PostDtoUpdate post);

        [Delete("/posts/{id}")]
        Task<bool> DeletePost(int id);

        /// <summary>
        /// Toggles the user's like on the post and returns the post.
        /// </summary>
        [Post("/posts/{postId}/likes")]
        Task<PostDto> CreateLike(int postId);

        [Post("/posts/{postId}/comments")]
        Task<PostCommentDto> CreateComment(int postId, [Body] PostCommentDtoUpdate comment);

        [Put("/posts/{postId}/comments/{id}")]
        Task<PostCommentDto> UpdateComment(int postId, int id, [Body] PostCommentDtoUpdate comment);

        [Delete("/posts/{postId}/comments/{id}")]
        Task<bool> DeleteComment(int postId, int id);

        #endregion

        #region Demos

        [Get("/delegates/{delegateId}/demos")]
        Task<HasMoreCollectionResponse<DemoDto>> GetDemos(int delegateId, short? statusId, string query, int pageIndex, int pageSize);

        [Get("/delegates/{delegateId}/affectations")]
        Task<HasMoreCollectionResponse<DemoDto>> GetAffectations(int delegateId, short delegateType, short? statusId, string query, int pageIndex, int pageSize);

        /// <summary>
        /// null when the delegate has no demo before this one.
        /// </summary>
        [Get("/demos/{demoId}/previouslocation")]
        Task<DemoLocationDto> GetPreviousDemoLocation(int demoId);

        [Get("/demos/{demoId}/nextlocation")]
        Task<DemoLocationDto> GetNextDemoLocation(int demoId);

        [Get("/demos/{demoId}/affectations")]
        Task<AffectationsResponse> GetAffectationsForDemo(int demoId);

        /// <summary>
        /// statusId 1 affects the demo to kit, 2 puts it back to be affected, 3 refuses it.
        /// </summary>
        [Put("/demos/{demoId}/status")]
        Task<DemoDto> UpdateDemoStatus(int demoId, short statusId, string kit);

        [Get("/delegates/{delegateId}/kitsavailabilities")]
        Task<KitsAvailabilitiesResponse> GetKitsAvailabilitiesAsync(int delegateId, int period);

        #endregion

        #region Contacts

        [Get("/delegates/{delegateId}/contacts")]
        Task<HasMoreCollectionResponse<ContactDto>> GetContacts(int delegateId, short? typeId, string query, int pageIndex, int pageSize);

        #endregion

        #region Catalog

        [Get("/articles")]
        Task<HasMoreCollectionResponse<ArticleDto>> GetArticles(short? categoryId, short? type, string query, int pageIndex, int pageSize);

        #endregion

        #region Dashboard

        /// <summary>
        /// period is yyyyMM. One DashboardDataDto per delegate type the user can see.
        /// </summary>
        [Get("/delegates/{delegateId}/dashboard")]
        Task<DashboardDataResponse> GetDashboardData(int delegateId, int period);

        /// <summary>
        /// period is yyyyMM for the month's challenges, or yyyy for the year's steps.
        /// </summary>
        [Get("/challenges")]
        Task<List<ChallengeInfoData>> GetChallengeInfos(int period);

        [Get("/delegates/{delegateId}/vics")]
        Task<DashboardVicsResponse> GetVics(int delegateId);

        #endregion
    }
}
