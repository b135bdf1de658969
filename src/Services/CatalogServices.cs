using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Dto;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.Services
{
    /// <summary>
    /// Fetches articles of a category (or of a type, for the categories the server knows as
    /// types) page by page, with a per-user and per-category cache for offline use.
    /// </summary>
    public class CatalogServices : BaseServices, ICatalogServices
    {
        public CatalogServices(
            ICacheManager cacheManager,
            ILogger logger,
            IAppState appState,
            IApiRepository apiRepository)
        : base(cacheManager, logger, appState, apiRepository)
        {
        }

        public async Task<bool> GetArticlesAsync(short? categoryId, short? type, string query, int pageIndex, FetchAction fetchAction)
        {
            var persistentKey = $"{_appState.UserInfo.UserId}_Articles_{categoryId}_{type}";

            var cachedData = new HasMoreCollectionResponse<ArticleDto>();
            try
            {
                cachedData = await _cacheManager.GetObjectAsync<HasMoreCollectionResponse<ArticleDto>>(persistentKey);
                _logger.WriteLine(cachedData != null ? $"{persistentKey} from cache" : $"{persistentKey} not present from cache");
            }
            catch (Exception)
            {
                _logger.WriteLine($"{persistentKey} not present from cache");
            }

            if (!_appState.IsConnected)
            {
                _logger.WriteLine($"{persistentKey} not CONNECTED");

                MessagingCenter.Send<object, NotConnectedAlertMessage>(this, string.Empty, new NotConnectedAlertMessage());

                if (cachedData != null)
                {
                    MessagingCenter.Send<object, DataReceivedMessage<List<ArticleDto>>>(this, string.Empty, new DataReceivedMessage<List<ArticleDto>>(cachedData.Results, fetchAction));
                }

                return false;
            }

            _logger.WriteLine($"{persistentKey} from server");

            var serverData = await _apiRepository.SafeCallAsync(api => api.GetArticles(categoryId, type, query, pageIndex, 50));
            if (serverData == null)
            {
                return false;
            }

            // Search results are passed on but never cached.
            if (!string.IsNullOrEmpty(query))
            {
                MessagingCenter.Send<object, DataReceivedMessage<List<ArticleDto>>>(this, string.Empty, new DataReceivedMessage<List<ArticleDto>>(serverData.Results, fetchAction));
                return serverData.HasMore;
            }

            if (fetchAction == FetchAction.LoadMore)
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

            if (fetchAction == FetchAction.Refresh || cachedData == null)
            {
                cachedData = serverData;
            }

            MessagingCenter.Send<object, DataReceivedMessage<List<ArticleDto>>>(this, string.Empty, new DataReceivedMessage<List<ArticleDto>>(serverData.Results, fetchAction));

            await _cacheManager.InsertObjectAsync(persistentKey, cachedData, DateTimeOffset.Now.AddMonths(6));
            _logger.WriteLine($"{persistentKey} inserted into cache");

            return serverData.HasMore;
        }
    }
}
