/*
 * Demo operations. Paged lists of demos and affectations report only a bool, while location
 * lookups, a demo's affectations and status updates return their DTOs directly.
 */
using System.Threading.Tasks;

using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Models.Dto;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    public interface IDemosServices
    {
        Task<bool> GetDemosAsync(short? statusId, string query, int pageIndex, FetchAction action);

        /// <summary>
        /// Unlike GetDemosAsync, this takes a delegate type, as IApi.GetAffectations does.
        /// </summary>
        Task<bool> GetAffectationsAsync(short? statusId, short delegateType, string query, int pageIndex, FetchAction action);

        Task<DemoLocationDto> GetPreviousDemoLocationAsync(int demoId);

        Task<DemoLocationDto> GetNextDemoLocationAsync(int demoId);

        Task<AffectationsResponse> GetAffectationsForDemoAsync(int demoId);

        Task<DemoDto> UpdateDemoStatusAsync(int demoId, short statusId, string kit);

        /// <summary>
        /// Takes an explicit delegate and period, plus an optional force that defaults to false.
        /// </summary>
        Task<bool> GetKitsAvailabilitiesAsync(int delegateId, int period, bool force = false);
    }
}
