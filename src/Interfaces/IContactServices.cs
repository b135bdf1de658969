/*
 * Fetches one page of contacts by type and query; only a bool comes back.
 */
using System.Threading.Tasks;

using Victoria.DelegateApp.Portable.Infrastructure.Enums;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    public interface IContactServices
    {
        Task<bool> GetContactsAsync(short? typeId, string query, int pageIndex, FetchAction action);
    }
}
