using System;
using System.Threading.Tasks;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Dto;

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
            // Search results are passed on but never cached.
            return await GetPagedDataAsync($"{_appState.UserInfo.UserId}_Articles_{categoryId}_{type}",
                api => api.GetArticles(categoryId, type, query, pageIndex, 50), string.IsNullOrEmpty(query), fetchAction);
        }
    }
}
