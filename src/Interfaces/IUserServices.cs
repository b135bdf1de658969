/*
 * User lifecycle: login with remember-me, profile loading and connect-as by user id, token
 * refresh, cache loads and logout; most methods return a bool.
 */
using System.Threading.Tasks;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    public interface IUserServices
    {
        Task<bool> LoginAsync(string userName, string password, bool rememberMe);

        Task<bool> LoadProfileAsync(string userId);

        Task<bool> ConnectAs(string userId);

        Task RefreshTokenIfNeededAsync();

        Task<bool> LoadUserInfoFromCacheAsync();

        Task<bool> LoadUserSettingsFromCacheAsync();

        Task<bool> LoadAppConfigFromCacheAsync();

        Task LogoutAsync();
    }
}
