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
            var persistentKey = $"{_appState.UserInfo.UserId}_Contacts";

            var cachedData = new HasMoreCollectionResponse<ContactDto>();
            try
            {
                cachedData = await _cacheManager.GetObjectAsync<HasMoreCollectionResponse<ContactDto>>(persistentKey);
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
                    MessagingCenter.Send<object, DataReceivedMessage<List<ContactDto>>>(this, string.Empty, new DataReceivedMessage<List<ContactDto>>(cachedData.Results, action));
                }

                return false;
            }

            _logger.WriteLine($"{persistentKey} from server");

            var serverData = await _apiRepository.SafeCallAsync(api => api.GetContacts(_appState.UserInfo.Current.DelegateId, typeId, query, pageIndex, 50));
            if (serverData == null)
            {
                return false;
            }

            // Search results and filtered lists are passed on but never cached.
            if (!string.IsNullOrEmpty(query) || typeId.HasValue)
            {
                MessagingCenter.Send<object, DataReceivedMessage<List<ContactDto>>>(this, string.Empty, new DataReceivedMessage<List<ContactDto>>(serverData.Results, action));
                return serverData.HasMore;
            }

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

            if (action == FetchAction.Refresh || cachedData == null)
            {
                cachedData = serverData;
            }

            MessagingCenter.Send<object, DataReceivedMessage<List<ContactDto>>>(this, string.Empty, new DataReceivedMessage<List<ContactDto>>(serverData.Results, action));

            await _cacheManager.InsertObjectAsync(persistentKey, cachedData, DateTimeOffset.Now.AddMonths(6));
            _logger.WriteLine($"{persistentKey} inserted into cache");

            return serverData.HasMore;
        }
    }
}
