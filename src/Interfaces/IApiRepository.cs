/*
 * Exposes the API clients, a settable current context and token requests, and runs calls against
 * IApi through SafeCallAsync.
 */
using System;
using System.Threading.Tasks;

using IdentityModel.Client;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    public interface IApiRepository
    {
        IApi Api { get; }
        IIdentityApi IdentityApi { get; }
        string CurrentContext { get; set; }

        void RebuildApiWithBase();

        /// <summary>
        /// This matches the Func&lt;Task&lt;string&gt;&gt; shape that
        /// AuthenticatedHttpClientHandler calls for its 401 retry.
        /// </summary>
        Task<string> RefreshTokenAsync();

        Task<TokenResponse> RequestPasswordTokenAsync(string userName, string password);

        Task<T> SafeCallAsync<T>(Func<IApi, Task<T>> action);
    }
}
