/*
 * Post and comment operations that take view models. GetPosts takes a category, a query and an
 * optional date, and reports only a bool. Create, update and like return the resulting PostDto or
 * PostCommentDto, and deletes return a bool.
 */
using System;
using System.Threading.Tasks;

using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.ViewModels;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    public interface INewsServices
    {
        Task<bool> GetPosts(int categoryId, string query, DateTime? from, FetchAction action);

        Task<PostDto> CreatePostAsync(PostViewModel post);

        Task<PostDto> UpdatePostAsync(PostViewModel post);

        Task<PostCommentDto> CreateCommentAsync(PostCommentViewModel comment);

        Task<PostCommentDto> UpdateCommentAsync(PostCommentViewModel comment);

        Task<bool> DeleteCommentAsync(PostCommentViewModel comment);

        /// <summary>
        /// This returns a whole PostDto rather than a like entry.
        /// </summary>
        Task<PostDto> CreateLikeAsync(PostViewModel post);

        Task<bool> DeletePostAsync(PostViewModel post);
    }
}
