/*
 * Monthly data and vics report only a bool and take an optional force that defaults to false;
 * challenge infos come back directly.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Victoria.DelegateApp.Portable.Models;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    public interface IDashboardServices
    {
        Task<bool> GetMonthlyDataAsync(int period, bool force = false);

        Task<List<ChallengeInfoData>> GetChallengeInfosAsync(int period);

        Task<bool> GetVicsDataAsync(bool force = false);
    }
}
