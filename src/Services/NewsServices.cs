/*
 * Keeps a per-user news feed of posts, with their comments and media, in step between a local
 * cache and a remote API. GetPosts reads the cached feed, then either replays it when offline or
 * fetches a page from the server, merges it according to the FetchAction, sorts it newest first by
 * LastUpdateDate and writes it back. Each create, update, like or delete calls the API first and
 * patches the cached feed through a private helper only when the call returns a non-null or true
 * result. Listeners learn of results through MessagingCenter messages sent with an empty key, and
 * every cache write uses the same per-user key and a six-month expiry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Refit;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Xamarin.Forms;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.ViewModels;
using Victoria.DelegateApp.Portable.Models.Dto;

namespace Victoria.DelegateApp.Portable.Services
{
	public class NewsServices : BaseServices, INewsServices
	{
		public NewsServices(ICacheManager cacheManager, ILogger logger,
												IAppState appState, IApiRepository apiRepository) :
			base(cacheManager, logger, appState, apiRepository)
		{
		}

		/// <summary>
		/// Returns whether the server reports more pages, and false when offline or when the server
		/// call yields null.
		/// </summary>
		public async Task<bool> GetPosts(int categoryId, string query, DateTime? from, FetchAction action)
		{
			// Key shared by every method here; a user id of 42 gives "42_News".
			var persistentKey = _appState.UserInfo.UserId + "_News";
			// If the cache read throws, this empty response stays in place; if the read succeeds
			// it may become null.
			PostsResponse cachedData = new PostsResponse();
			try
			{
				cachedData = await _cacheManager.GetObjectAsync<PostsResponse>(persistentKey);
				if (cachedData != null)
					_logger.WriteLine(persistentKey + " from cache");
				else
					_logger.WriteLine(persistentKey + " not present from cache");
			}
			catch (Exception)
			{
				_logger.WriteLine(persistentKey + " not present from cache");
			}

			// Offline path: an alert is sent first, then the cached feed if there is one, so
			// listeners still get data, and the method returns false.
			if (!_appState.IsConnected)
			{
				_logger.WriteLine(persistentKey + " not CONNECTED");
				MessagingCenter.Send<object, NotConnectedAlertMessage>(this, string.Empty, new NotConnectedAlertMessage());
				if (cachedData != null)
				{
					MessagingCenter.Send<object, DataReceivedMessage<List<PostDto>>>
						(this, string.Empty, new DataReceivedMessage<List<PostDto>>(cachedData.Results,
						                                                            action));
				}
				return false;
			}

			// A non-null from date means an older page is being appended, so it overrides whatever
			// action the caller passed.
			if (from != null)
			{
				action = FetchAction.LoadMore;
			}

			_logger.WriteLine(persistentKey + " from server");
			var serverData = await _apiRepository.SafeCallAsync<PostsResponse>(api =>
																																					 api.GetPosts(
																																						 _appState.UserInfo.Current.DelegateId,
																																						 categoryId, query, from));

			if (serverData != null)
			{
				// Search results go straight to listeners and are never merged or cached, so the
				// stored feed holds only unfiltered posts.
				if (!string.IsNullOrEmpty(query))
				{
					MessagingCenter.Send<object, DataReceivedMessage<List<PostDto>>>
							(this, string.Empty, new DataReceivedMessage<List<PostDto>>(serverData.Results, action));
					return serverData.HasMore;
				}

				// LoadMore appends the new page to the cached list, or uses the server page as the
				// feed when nothing was cached; for example, 20 cached posts plus a page of 10
				// give 30.
				if (action == FetchAction.LoadMore)
				{
					if (cachedData?.Results != null)
					{
						cachedData.Results.AddRange(serverData.Results);
					}
					else
					{
						cachedData = serverData;
					}
				}

				// Refresh drops the cached feed and keeps only the fresh page; any other action
				// leaves cachedData as it was read.
				if (action == FetchAction.Refresh)
				{
					cachedData = serverData;
				}

				cachedData.Results = cachedData.Results.OrderByDescending(o => o.LastUpdateDate).ToList();

				// Listeners receive only the new page and the action, not the merged feed.
				MessagingCenter.Send<object, DataReceivedMessage<List<PostDto>>>
				(this, string.Empty, new DataReceivedMessage<List<PostDto>>(serverData.Results, action));

				// Six months from now, the same lifetime used by every cache write in this class.
				var expiration = DateTimeOffset.Now.AddMonths(6);


				_logger.WriteLine(persistentKey + " insert into cache");
				await _cacheManager.InsertObjectAsync<PostsResponse>(persistentKey, cachedData, expiration);
				_logger.WriteLine(persistentKey + " inserted into cache");
				return serverData.HasMore;
			}

			return false;
		}

		/// <summary>
		/// Upserts one post: any cached post with the same Id is replaced by dto, the list is
		/// re-sorted, an UpdateItem message is sent and the feed is saved. When no feed is cached
		/// it returns without sending a message.
		/// </summary>
		async Task UpdateCacheWithDto(PostDto dto)
		{
			var persistentKey = _appState.UserInfo.UserId + "_News";

			var cachedData = await _cacheManager.GetObjectAsync<PostsResponse>(persistentKey);
			if (cachedData == null)
				return;

			var postDto = cachedData.Results.FirstOrDefault(f => f.Id == dto.Id);

			if (postDto != null)
				cachedData.Results.Remove(postDto);

			cachedData.Results.Add(dto);

			cachedData.Results = cachedData.Results.OrderByDescending(o => o.LastUpdateDate).ToList();

			MessagingCenter.Send<object, PostUpdateMessage>(this, string.Empty, new PostUpdateMessage(dto, FetchAction.UpdateItem));

			var expiration = DateTimeOffset.Now.AddMonths(6);
			await _cacheManager.InsertObjectAsync<PostsResponse>(persistentKey, cachedData, expiration);
		}

		/// <summary>
		/// Inserts or replaces a comment, matched by Id, inside one cached post; if the feed or the
		/// post is not cached it returns without sending a message.
		/// </summary>
		async Task UpdateCacheWithCommentDto(int postId, PostCommentDto dto)
		{
			var persistentKey = _appState.UserInfo.UserId + "_News";

			var cachedData = await _cacheManager.GetObjectAsync<PostsResponse>(persistentKey);
			if (cachedData == null)
				return;

			var postDto = cachedData.Results.FirstOrDefault(f => f.Id == postId);

			if (postDto == null)
				return;

			var postCommentDto = postDto.Comments.FirstOrDefault(f => f.Id == dto.Id);

			if (postCommentDto != null)
				postDto.Comments.Remove(postCommentDto);

			postDto.Comments.Add(dto);

			// The same post instance is taken out and appended again, and the sort that follows
			// puts it back in LastUpdateDate order.
			cachedData.Results.RemoveAll(r => r.Id == postId);
			cachedData.Results.Add(postDto);

			cachedData.Results = cachedData.Results.OrderByDescending(o => o.LastUpdateDate).ToList();

			MessagingCenter.Send<object, PostUpdateMessage>(this, string.Empty, new PostUpdateMessage(postDto, FetchAction.UpdateItem));

			var expiration = DateTimeOffset.Now.AddMonths(6);
			await _cacheManager.InsertObjectAsync<PostsResponse>(persistentKey, cachedData, expiration);
		}

		/// <summary>
		/// Removes a comment by id from a cached post, and returns silently when the feed or the
		/// post is not cached. The post order is not touched here, so there is no re-sort.
		/// </summary>
		async Task DeleteCommentFromCache(int postId, int id)
		{
			var persistentKey = _appState.UserInfo.UserId + "_News";

			var cachedData = await _cacheManager.GetObjectAsync<PostsResponse>(persistentKey);
			if (cachedData == null)
				return;

			var postDto = cachedData.Results.FirstOrDefault(f => f.Id == postId);

			if (postDto == null)
				return;

			postDto.Comments.RemoveAll(r => r.Id == id);

			MessagingCenter.Send<object, PostUpdateMessage>(this, string.Empty, new PostUpdateMessage(postDto, FetchAction.UpdateItem));

			var expiration = DateTimeOffset.Now.AddMonths(6);
			await _cacheManager.InsertObjectAsync<PostsResponse>(persistentKey, cachedData, expiration);
		}

		/// <summary>
		/// Removes the post if it is cached, then re-sorts and saves the feed whether or not
		/// anything was removed.
		/// </summary>
		async Task DeletePostFromCache(int postId)
		{
			var persistentKey = _appState.UserInfo.UserId + "_News";

			var cachedData = await _cacheManager.GetObjectAsync<PostsResponse>(persistentKey);
			if (cachedData == null)
				return;

			var postDto = cachedData.Results.FirstOrDefault(f => f.Id == postId);

			if (postDto != null)
				cachedData.Results.Remove(postDto);

			cachedData.Results = cachedData.Results.OrderByDescending(o => o.LastUpdateDate).ToList();

			// A post found by a search may not be in the cached feed: the message still names it.
			MessagingCenter.Send<object, PostUpdateMessage>(this, string.Empty, new PostUpdateMessage(postDto ?? new PostDto { Id = postId }, FetchAction.DeleteItem));

			var expiration = DateTimeOffset.Now.AddMonths(6);
			await _cacheManager.InsertObjectAsync<PostsResponse>(persistentKey, cachedData, expiration);
		}

		/// <summary>
		/// Every new media item is uploaded as a JPEG stream part before the post is created; a
		/// failed upload returns null and no post is created.
		/// </summary>
		public async Task<PostDto> CreatePostAsync(PostViewModel post)
		{
			var files = new List<StreamPart>();
			foreach (var f in post.Medias.Where(w => w.IsNew))
			{
				files.Add(new StreamPart(new MemoryStream(f.MediaData), f.StorageFileName, "image/jpeg"));
			}

			if (files.Count > 0)
			{
				var uploadResult = await _apiRepository.SafeCallAsync<bool>(api => api.UploadBlob(files));
				if (!uploadResult)
				{
					return null;
				}
			}

			// All media go into the request, each file name prefixed with the user id, so user 42
			// and "a.jpg" give "42/a.jpg". PublishDate uses local time.
			var dto = new PostDtoUpdate
			{
				Content = post.Content,
				PublishDate = DateTime.Now,
				TypeId = (short)post.Category,
				TargetId = post.TargetId,
				IsPushEnabled = post.IsPushEnabled,
				Medias = post.Medias.Select(s => new PostMediaDto
				{
					Id = s.Id,
					TypeId = (short)s.Type,
					Filename = _appState.UserInfo.UserId + "/" + s.StorageFileName,
					IsNew = s.IsNew
				}).ToList()
			};
			var result = await _apiRepository.SafeCallAsync<PostDto>(api => api.CreatePost(dto));
			if (result != null)
			{
				// Once the server accepts the post, its photos are marked as already uploaded.
				foreach (var media in post.Medias)
				{
					media.IsNew = false;
				}

				await UpdateCacheWithDto(result);
			}

			return result;
		}

		/// <summary>
		/// Unlike create, this reads InternalMedias and sends only media marked new or deleted,
		/// leaving unchanged media out of the request.
		/// </summary>
		public async Task<PostDto> UpdatePostAsync(PostViewModel post)
		{
			var files = new List<StreamPart>();
			foreach (var f in post.InternalMedias.Where(w => w.IsNew))
			{
				files.Add(new StreamPart(new MemoryStream(f.MediaData), f.StorageFileName, "image/jpeg"));
			}

			if (files.Count > 0)
			{
				var uploadResult = await _apiRepository.SafeCallAsync<bool>(api => api.UploadBlob(files));
				if (!uploadResult)
				{
					return null;
				}
			}

			var dto = new PostDtoUpdate
			{
				Content = post.Content,
				PublishDate = DateTime.Now,
				TargetId = post.TargetId,
				TypeId = (short)post.Category,
				IsPushEnabled = post.IsPushEnabled,
				Medias = post.InternalMedias.Where(w => w.IsDeleted || w.IsNew).Select(s => new PostMediaDto
				{
					Id = s.Id,
					TypeId = (short)s.Type,
					Filename = _appState.UserInfo.UserId + "/" + s.StorageFileName,
					IsNew = s.IsNew,
					IsDeleted = s.IsDeleted
				}).ToList()
			};
			// The post is addressed by post.Id; a null result leaves the cache and the media flags
			// unchanged.
			var result = await _apiRepository.SafeCallAsync<PostDto>(api => api.UpdatePost(post.Id, dto));

			if (result != null)
			{
				// As after a create, the photos sent are no longer new.
				foreach (var media in post.InternalMedias)
				{
					media.IsNew = false;
				}

				await UpdateCacheWithDto(result);
			}

			return result;
		}

		/// <summary>
		/// No blob upload happens for comments; media marked new or deleted are only described in
		/// the request.
		/// </summary>
		public async Task<PostCommentDto> CreateCommentAsync(PostCommentViewModel comment)
		{
			var dto = new PostCommentDtoUpdate
			{
				Content = comment.Comment,
				Medias = comment.Medias.Where(w => w.IsDeleted || w.IsNew).Select(s => new PostMediaDto
				{
					Id = s.Id,
					TypeId = (short)s.Type,
					Filename = _appState.UserInfo.UserId + "/" + s.StorageFileName,
					IsNew = s.IsNew,
					IsDeleted = s.IsDeleted
				}).ToList()
			};

			var result = await _apiRepository.SafeCallAsync<PostCommentDto>(api => api.CreateComment(comment.PostId, dto));
			if (result != null)
			{
				// The comment is merged into the cached copy of the post it belongs to.
				await UpdateCacheWithCommentDto(comment.PostId, result);
			}

			return result;
		}

		public async Task<PostCommentDto> UpdateCommentAsync(PostCommentViewModel comment)
		{
			var dto = new PostCommentDtoUpdate
			{
				Content = comment.Comment,
				Medias = comment.Medias.Where(w => w.IsDeleted || w.IsNew).Select(s => new PostMediaDto
				{
					Id = s.Id,
					TypeId = (short)s.Type,
					Filename = _appState.UserInfo.UserId + "/" + s.StorageFileName,
					IsNew = s.IsNew,
					IsDeleted = s.IsDeleted
				}).ToList()
			};

			var result = await _apiRepository.SafeCallAsync<PostCommentDto>(api => api.UpdateComment(comment.PostId, comment.Id, dto));
			if (result != null)
			{
				await UpdateCacheWithCommentDto(comment.PostId, result);
			}

			return result;
		}

		public async Task<bool> DeleteCommentAsync(PostCommentViewModel comment)
		{
			// The cache is changed only after the server confirms the deletion.
			var result = await _apiRepository.SafeCallAsync<bool>(api => api.DeleteComment(comment.PostId, comment.Id));

			if (result)
			{
				await DeleteCommentFromCache(comment.PostId, comment.Id);
			}
			return result;
		}

		/// <summary>
		/// The server returns the whole updated post, which replaces the cached copy of that post.
		/// </summary>
		public async Task<PostDto> CreateLikeAsync(PostViewModel post)
		{
			var result = await _apiRepository.SafeCallAsync<PostDto>(api =>
																															 api.CreateLike(post.Id));
			if (result != null)
			{
				await UpdateCacheWithDto(result);
			}

			return result;
		}

		public async Task<bool> DeletePostAsync(PostViewModel post)
		{
			// The cached post is removed only when the server reports success.
			var result = await _apiRepository.SafeCallAsync<bool>(api => api.DeletePost(post.Id));
			if (result)
			{
				await DeletePostFromCache(post.Id);
			}
			return result;
		}
	}
}
