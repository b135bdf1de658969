/*
 * Declares the builders of article, post and comment view models. A post can be created blank or
 * from a PostDto, and UpdatePostViewModelWithDto refills an existing post from a DTO.
 */
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Models.Dto;
using Victoria.DelegateApp.Portable.ViewModels;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    public interface IViewModelsFactory
    {
        ArticleViewModel CreateArticleViewModel(ArticleDto dto);

        PostViewModel CreatePostViewModel(NewsViewModel parent, PostDto dto = null);

        PostViewModel UpdatePostViewModelWithDto(PostViewModel post, PostDto dto);

        PostCommentViewModel CreatePostCommentViewModel(NewsViewModel parent, int postId);
    }
}
