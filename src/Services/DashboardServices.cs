using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Models.Dto;

namespace Victoria.DelegateApp.Portable.Services
{
    /// <summary>
    /// Dashboard figures per user and period, cached per user for offline use and published
    /// through MessagingCenter by GetGenericData.
    /// </summary>
    public class DashboardServices : BaseServices, IDashboardServices
    {
        public DashboardServices(
            ICacheManager cacheManager,
            ILogger logger,
            IAppState appState,
            IApiRepository apiRepository)
        : base(cacheManager, logger, appState, apiRepository)
        {
        }

        /// <summary>
        /// Same key as the one the profile fills for the current period, so the dashboard opens
        /// on it without a call. A page without data gets a message with null data.
        /// </summary>
        public async Task<bool> GetMonthlyDataAsync(int period, bool force = false)
        {
            var persistentKey = $"{_appState.UserInfo.UserId}_Turnovers_{period}";
            var delegateId = _appState.UserInfo.Current.DelegateId;

            var data = await GetGenericData(persistentKey,
                () => _apiRepository.SafeCallAsync(api => api.GetDashboardData(delegateId, period)),
                force,
                true);

            return data != null;
        }

        /// <summary>
        /// The challenges of a period (yyyyMM) or of a year (yyyy). Offline, or when the server
        /// gives nothing, the cached list (null when none).
        /// </summary>
        public async Task<List<ChallengeInfoData>> GetChallengeInfosAsync(int period)
        {
            var persistentKey = $"{_appState.UserInfo.UserId}_ChallengeInfos_{period}";

            if (_appState.IsConnected)
            {
                var serverData = await _apiRepository.SafeCallAsync(api => api.GetChallengeInfos(period));
                if (serverData != null)
                {
                    await _cacheManager.InsertObjectAsync(persistentKey, serverData, DateTimeOffset.Now.AddMonths(6));
                    return serverData;
                }
            }

            try
            {
                return await _cacheManager.GetObjectAsync<List<ChallengeInfoData>>(persistentKey);
            }
            catch (Exception)
            {
                _logger.WriteLine($"{persistentKey} not present from cache");
                return null;
            }
        }

        public async Task<bool> GetVicsDataAsync(bool force = false)
        {
            var persistentKey = $"{_appState.UserInfo.UserId}_Vics";
            var delegateId = _appState.UserInfo.Current.DelegateId;

            var data = await GetGenericData(persistentKey,
                () => _apiRepository.SafeCallAsync(api => api.GetVics(delegateId)),
                force,
                false);

            return data != null;
        }
    }
}
