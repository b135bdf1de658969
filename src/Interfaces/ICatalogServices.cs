/*
 * Fetches one page of articles; only a bool comes back, not the articles themselves.
 */
using System.Threading.Tasks;

using Victoria.DelegateApp.Portable.Infrastructure.Enums;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    public interface ICatalogServices
    {
        Task<bool> GetArticlesAsync(short? categoryId, short? type, string query, int pageIndex, FetchAction fetchAction);
    }
}
