/*
 * Loads paged demo and affectation lists for the signed-in user and keeps the unfiltered pages in
 * a per-user cache. It answers through MessagingCenter: list pages go out as DataReceivedMessage
 * together with the caller's FetchAction, and a NotConnectedAlertMessage goes out when the app is
 * offline. The bool the list methods return tells only whether the server reports more pages. The
 * remaining methods forward a single API call through SafeCallAsync without caching, except kit
 * availability, which goes through the base class's GetGenericData. Every cache key begins with
 * _appState.UserInfo.UserId, so user info must be set before any list or kit call.
 */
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
    /// Shares its cache manager, logger, app state and API repository with BaseServices, which
    /// receives all four through the constructor.
    /// </summary>
    public class DemosServices : BaseServices, IDemosServices
    {
        public DemosServices(
            ICacheManager cacheManager,
            ILogger logger,
            IAppState appState,
            IApiRepository apiRepository)
        : base(cacheManager, logger, appState, apiRepository)
        {
        }

        /// <summary>
        /// Returns true only when the server answers and its HasMore flag is set, so callers stop
        /// paging on an offline call or a failed request.
        /// </summary>
        public async Task<bool> GetDemosAsync(short? statusId, string query, int pageIndex, FetchAction action)
        {
            var persistentKey = $"{_appState.UserInfo.UserId}_Demos";

            // If the cache read throws, cachedData keeps this empty instance rather than null,
            // while a read that returns null replaces it with null.
            var cachedData = new HasMoreCollectionResponse<DemoDto>();
            try
            {
                cachedData = await _cacheManager.GetObjectAsync<HasMoreCollectionResponse<DemoDto>>(persistentKey);
                if (cachedData != null)
                {
                    _logger.WriteLine($"{persistentKey} from cache");
                }
                else
                {
                    _logger.WriteLine($"{persistentKey} not present from cache");
                }
            }
            catch (Exception)
            {
                _logger.WriteLine($"{persistentKey} not present from cache");
            }

            // When offline, the alert is always sent, and the cached list is sent with the
            // caller's action before returning false.
            if (!_appState.IsConnected)
            {
                _logger.WriteLine($"{persistentKey} not CONNECTED");

                MessagingCenter.Send<object, NotConnectedAlertMessage>(this, string.Empty, new NotConnectedAlertMessage());

                if (cachedData != null)
                {
                    MessagingCenter.Send<object, DataReceivedMessage<List<DemoDto>>>(this, string.Empty, new DataReceivedMessage<List<DemoDto>>(cachedData.Results, action));
                }

                return false;
            }

            _logger.WriteLine($"{persistentKey} from server");

            // The page size is fixed at 50, and a null result from SafeCallAsync falls through to
            // return false without sending any message.
            var serverData = await _apiRepository.SafeCallAsync(api => api.GetDemos(_appState.UserInfo.Current.DelegateId, statusId, query, pageIndex, 50));
            if (serverData != null)
            {
                // Search and status-filtered results are passed on but never written to the cache,
                // so the cache holds only the unfiltered list.
                if (!string.IsNullOrEmpty(query) || statusId.HasValue)
                {
                    MessagingCenter.Send<object, DataReceivedMessage<List<DemoDto>>>(this, string.Empty, new DataReceivedMessage<List<DemoDto>>(serverData.Results, action));
                    return serverData.HasMore;
                }
                else
                {
                    // LoadMore appends the new page to the cached list. For example, with 50
                    // cached items, page 1 with 50 more results leaves 100 items in the cache.
                    // With no cached list, the server page becomes the cache.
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

                    // Refresh replaces the whole cached list with the first page just fetched.
                    // Only LoadMore and Refresh change what is written back below.
                    if (action == FetchAction.Refresh)
                    {
                        cachedData = serverData;
                    }

                    // The message carries only this page's results, not the merged cached list,
                    // together with the action.
                    MessagingCenter.Send<object, DataReceivedMessage<List<DemoDto>>>(this, string.Empty, new DataReceivedMessage<List<DemoDto>>(serverData.Results, action));

                    _logger.WriteLine($"{persistentKey} insert into cache");

                    // Each write overwrites the entry under the same key and sets it to expire six
                    // months from now.
                    await _cacheManager.InsertObjectAsync(persistentKey, cachedData, DateTimeOffset.Now.AddMonths(6));

                    _logger.WriteLine($"{persistentKey} inserted into cache");

                    return serverData.HasMore;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Same flow as GetDemosAsync, with a cache key of its own for each status and delegate type
        /// filter, so one filter's pages never mix into another's.
        /// </summary>
        public async Task<bool> GetAffectationsAsync(short? statusId, short delegateType, string query, int pageIndex, FetchAction action)
        {
            // A null statusId renders as nothing in the key. For example, user 42 with no status
            // and delegate type 3 gives "42_Affectations__3".
            var persistentKey = $"{_appState.UserInfo.UserId}_Affectations_{statusId}_{delegateType}";

            var cachedData = new HasMoreCollectionResponse<DemoDto>();
            try
            {
                cachedData = await _cacheManager.GetObjectAsync<HasMoreCollectionResponse<DemoDto>>(persistentKey);
                if (cachedData != null)
                {
                    _logger.WriteLine($"{persistentKey} from cache");
                }
                else
                {
                    _logger.WriteLine($"{persistentKey} not present from cache");
                }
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
                    MessagingCenter.Send<object, DataReceivedMessage<List<DemoDto>>>(this, string.Empty, new DataReceivedMessage<List<DemoDto>>(cachedData.Results, action));
                }

                return false;
            }

            _logger.WriteLine($"{persistentKey} from server");

            // The delegate type is passed to the API before the status, unlike the parameter order
            // of this method.
            var serverData = await _apiRepository.SafeCallAsync(api => api.GetAffectations(_appState.UserInfo.Current.DelegateId, delegateType, statusId, query, pageIndex, 50));
            if (serverData != null)
            {
                // Only a text query skips the cache here. A status filter is still cached, because
                // the status is already part of the key.
                if (!string.IsNullOrEmpty(query))
                {
                    MessagingCenter.Send<object, DataReceivedMessage<List<DemoDto>>>(this, string.Empty, new DataReceivedMessage<List<DemoDto>>(serverData.Results, action));
                    return serverData.HasMore;
                }
                else
                {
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

                    if (action == FetchAction.Refresh)
                    {
                        cachedData = serverData;
                    }

                    MessagingCenter.Send<object, DataReceivedMessage<List<DemoDto>>>(this, string.Empty, new DataReceivedMessage<List<DemoDto>>(serverData.Results, action));

                    _logger.WriteLine($"{persistentKey} insert into cache");

                    await _cacheManager.InsertObjectAsync(persistentKey, cachedData, DateTimeOffset.Now.AddMonths(6));

                    _logger.WriteLine($"{persistentKey} inserted into cache");

                    return serverData.HasMore;
                }
            }

            return false;
        }

        /// <summary>
        /// These lookups go straight to the API with no cache and no connectivity check, and they
        /// return whatever SafeCallAsync yields.
        /// </summary>
        public async Task<DemoLocationDto> GetPreviousDemoLocationAsync(int demoId)
        {
            return await _apiRepository.SafeCallAsync(api => api.GetPreviousDemoLocation(demoId));
        }

        public async Task<DemoLocationDto> GetNextDemoLocationAsync(int demoId)
        {
            return await _apiRepository.SafeCallAsync(api => api.GetNextDemoLocation(demoId));
        }

        public async Task<AffectationsResponse> GetAffectationsForDemoAsync(int demoId)
        {
            return await _apiRepository.SafeCallAsync(api => api.GetAffectationsForDemo(demoId));
        }

        /// <summary>
        /// Sends the new status and kit for the demo and returns the updated demo as the server
        /// reports it.
        /// </summary>
        public async Task<DemoDto> UpdateDemoStatusAsync(int demoId, short statusId, string kit)
        {
            return await _apiRepository.SafeCallAsync(api => api.UpdateDemoStatus(demoId, statusId, kit));
        }

        /// <summary>
        /// The cache key is per user and per period, so each period is cached on its own. Force is
        /// passed on to GetGenericData.
        /// </summary>
        public async Task<bool> GetKitsAvailabilitiesAsync(int delegateId, int period, bool force = false)
        {
            // For example, user 42 and period 3 give the key "42_kits_3".
            var persistentKey = $"{_appState.UserInfo.UserId}_kits_{period}";

            await GetGenericData(persistentKey,
                () => _apiRepository.SafeCallAsync(api => api.GetKitsAvailabilitiesAsync(delegateId, period)),
                force,
                true);

            // Returns true whatever GetGenericData did, so callers can't learn from this value
            // whether the fetch succeeded.
            return true;
        }
    }
}
