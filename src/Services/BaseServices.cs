using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Interfaces;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Dto;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.Services
{
    /// <summary>
    /// Shared parts of the services: the cache, the logger, the app state, the API and the event
    /// tracker, plus the cache-or-server fetch that publishes its result through MessagingCenter.
    /// </summary>
    public class BaseServices
    {
        protected readonly ICacheManager _cacheManager;
        protected readonly ILogger _logger;
        protected readonly IAppState _appState;
        protected readonly IApiRepository _apiRepository;
        protected readonly IEventTracker _eventTracker;

        public BaseServices(ICacheManager cacheManager, ILogger logger, IAppState appState, IApiRepository apiRepository)
        {
            _cacheManager = cacheManager;
            _logger = logger;
            _appState = appState;
            _apiRepository = apiRepository;
            _eventTracker = DependencyService.Get<IEventTracker>();
        }

        /// <summary>
        /// Sends a DataReceivedMessage&lt;T&gt; with the data under persistentKey (the caller makes
        /// the key per user). Offline: NotConnectedAlertMessage, then the cached data. Online: the
        /// cached data unless force is set or nothing is cached, otherwise the server's data, which
        /// then replaces the cache for six months. When the server gives nothing, the cached data
        /// is sent instead. With nothing to send, a message with null data goes out only when
        /// sendIfEmpty is set, so a page can clear what it shows. Returns the data sent.
        /// </summary>
        protected async Task<T> GetGenericData<T>(string persistentKey, Func<Task<T>> fetchFunc, bool force = false, bool sendIfEmpty = false)
            where T : class
        {
            T cachedData = null;
            try
            {
                cachedData = await _cacheManager.GetObjectAsync<T>(persistentKey);
                _logger.WriteLine(cachedData != null ? $"{persistentKey} from cache" : $"{persistentKey} not present from cache");
            }
            catch (Exception)
            {
                _logger.WriteLine($"{persistentKey} not present from cache");
            }

            T data = cachedData;

            if (!_appState.IsConnected)
            {
                _logger.WriteLine($"{persistentKey} not CONNECTED");
                MessagingCenter.Send<object, NotConnectedAlertMessage>(this, string.Empty, new NotConnectedAlertMessage());
            }
            else if (force || cachedData == null)
            {
                _logger.WriteLine($"{persistentKey} from server");
                var serverData = await fetchFunc();
                if (serverData != null)
                {
                    data = serverData;
                    await _cacheManager.InsertObjectAsync(persistentKey, serverData, DateTimeOffset.Now.AddMonths(6));
                    _logger.WriteLine($"{persistentKey} inserted into cache");
                }
            }

            if (data != null || sendIfEmpty)
            {
                MessagingCenter.Send<object, DataReceivedMessage<T>>(this, string.Empty, new DataReceivedMessage<T>(data, FetchAction.Refresh));
            }

            return data;
        }

        /// <summary>
        /// One page of a list, in DemosServices' way: offline, NotConnectedAlertMessage, then the
        /// list cached under persistentKey, and false. Online, the page from the server is sent; a
        /// refresh replaces the cache with it and a load more adds it, unless cache is false
        /// (searches, filtered lists). Returns whether the server has more.
        /// </summary>
        protected async Task<bool> GetPagedDataAsync<T>(string persistentKey, Func<IApi, Task<HasMoreCollectionResponse<T>>> fetch, bool cache, FetchAction action)
        {
            var cachedData = new HasMoreCollectionResponse<T>();
            try
            {
                cachedData = await _cacheManager.GetObjectAsync<HasMoreCollectionResponse<T>>(persistentKey);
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
                    MessagingCenter.Send<object, DataReceivedMessage<List<T>>>(this, string.Empty, new DataReceivedMessage<List<T>>(cachedData.Results, action));
                }

                return false;
            }

            _logger.WriteLine($"{persistentKey} from server");

            var serverData = await _apiRepository.SafeCallAsync(fetch);
            if (serverData == null)
            {
                return false;
            }

            if (!cache)
            {
                MessagingCenter.Send<object, DataReceivedMessage<List<T>>>(this, string.Empty, new DataReceivedMessage<List<T>>(serverData.Results, action));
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

            MessagingCenter.Send<object, DataReceivedMessage<List<T>>>(this, string.Empty, new DataReceivedMessage<List<T>>(serverData.Results, action));

            await _cacheManager.InsertObjectAsync(persistentKey, cachedData, DateTimeOffset.Now.AddMonths(6));
            _logger.WriteLine($"{persistentKey} inserted into cache");

            return serverData.HasMore;
        }
    }
}
