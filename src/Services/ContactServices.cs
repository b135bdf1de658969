using System;
using System.Threading.Tasks;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Dto;

namespace Victoria.DelegateApp.Portable.Services
{
    /// <summary>
    /// Fetches contacts page by page, keeps a per-user cache for offline use and publishes
    /// results through MessagingCenter, as DemosServices does for demos.
    /// </summary>
    public class ContactServices : BaseServices, IContactServices
    {
        public ContactServices(
            ICacheManager cacheManager,
            ILogger logger,
            IAppState appState,
            IApiRepository apiRepository)
        : base(cacheManager, logger, appState, apiRepository)
        {
        }

        public async Task<bool> GetContactsAsync(short? typeId, string query, int pageIndex, FetchAction action)
        {
            // Search results and filtered lists are passed on but never cached.
            return await GetPagedDataAsync($"{_appState.UserInfo.UserId}_Contacts",
                api => api.GetContacts(_appState.UserInfo.Current.DelegateId, typeId, query, pageIndex, 50), string.IsNullOrEmpty(query) && !typeId.HasValue, action);
        }
    }
}
