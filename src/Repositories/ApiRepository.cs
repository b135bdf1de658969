/*
 * Owns the HTTP clients used to reach the services. A Refit IApi proxy is built on a client whose
 * handler is given a callback to RefreshTokenAsync, and a separate client is used for token
 * requests. The API base address comes from the app state. When a UserChangedMessage reports a
 * different context, the client and proxy are rebuilt so that later calls use the new base. Token
 * refresh writes the new tokens into the shared user info and caches it; on failure it clears the
 * cache and navigates to the login page. SafeCallAsync wraps API calls and shows an error toast
 * instead of throwing.
 */
using System;
using Xamarin.Forms;
using Refit;
using Victoria.DelegateApp.Portable.Infrastructure;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Common;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using System.Net.Http;
using Prism.Navigation;
using Acr.UserDialogs;
using System.Threading.Tasks;
using IdentityModel.Client;

namespace Victoria.DelegateApp.Portable.Repositories
{
    public class ApiRepository : IApiRepository, IDisposable
    {
        private readonly IAppState _appState;
        private readonly ILocalisationManager _locManager;
        private readonly ILogger _logger;
        private readonly ICacheManager _cacheManager;
        private readonly INavigationService _navigationService;
        public IApi Api { get; private set; }
        public IIdentityApi IdentityApi { get; private set; }
        public string CurrentContext { get; set; }
        /// <summary>
        /// Uses AppConfig.ServerBase plus the token path when ServerBase is set, and a fixed
        /// default address otherwise. The value is re-evaluated on each access, so a changed
        /// ServerBase applies to the next token request.
        /// </summary>
        private string TokenAddress => string.IsNullOrEmpty(AppConfig.ServerBase) ? "https://identity.sample-shop.example/connect/token" : AppConfig.ServerBase + "/connect/token";
        private HttpClient _httpClient;
        private HttpClient _httpIdentityClient;

        public ApiRepository(IAppState appState,
                             ILocalisationManager locManager,
                             ILogger logger,
                             ICacheManager cacheManager,
                             INavigationService navigationService)
        {
            _appState = appState;
            _locManager = locManager;
            _logger = logger;
            _cacheManager = cacheManager;
            _navigationService = navigationService;

            // The handler receives the app state, the localisation manager and a delegate that
            // runs RefreshTokenAsync.
            _httpClient = new HttpClient(new AuthenticatedHttpClientHandler(_appState, _locManager,
                async () =>  await RefreshTokenAsync()))
            {
                BaseAddress = new Uri(appState.GetApiBase())
            };
            // Token requests go through their own client, which lacks the authenticating handler,
            // so a refresh never passes back through the handler that asked for it.
            _httpIdentityClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());

            Api = RestService.For<IApi>(_httpClient);

            // The subscription uses an empty message name; Dispose removes it with the same sender
            // type, message type and name.
            MessagingCenter.Subscribe<object, UserChangedMessage>(this, string.Empty, OnUserChanged, null);
        }

        private void OnUserChanged(object arg1, UserChangedMessage mess)
        {
            // Only a change of context triggers a rebuild; the new context is recorded after the
            // rebuild, and repeated messages for the same context leave the client as it is.
            if (CurrentContext != mess.UserInfo.Current.Context)
            {
                this.RebuildApiWithBase();
                CurrentContext = mess.UserInfo.Current.Context;
            }
        }

        /// <summary>
        /// Mirrors the constructor and reads GetApiBase again so the base address reflects the
        /// current app state. Api must be recreated because the Refit proxy is bound to the client
        /// it was built on.
        /// </summary>
        public void RebuildApiWithBase()
        {
            _httpClient.Dispose();
            _httpClient = new HttpClient(new AuthenticatedHttpClientHandler(_appState, _locManager,
                async () => await RefreshTokenAsync()))
            {
                BaseAddress = new Uri(_appState.GetApiBase())
            };
            Api = RestService.For<IApi>(_httpClient);
        }

        public async Task<string> RefreshTokenAsync()
        {
            // Returns an empty string, not null, when offline or when no refresh token is stored.
            // The ?. covers a null Tokens, but UserInfo itself must be non-null.
            if (!_appState.IsConnected || string.IsNullOrEmpty(_appState.UserInfo.Tokens?.RefreshToken))
                return "";

            var response = await _httpIdentityClient.RequestRefreshTokenAsync(new RefreshTokenRequest()
            {
                Address = TokenAddress,
                ClientId = "YOUR_CLIENT_ID",
                ClientSecret = "YOUR_CLIENT_SECRET",
                RefreshToken = _appState.UserInfo.Tokens.RefreshToken
            });
            // On error, the cached user info is removed, the loaded flag is cleared and the app
            // navigates to the login page, so the user must sign in again; the empty string tells
            // the caller that no token was obtained.
            if (response.IsError)
            {
                _logger.WriteLine("Refreshing token error" + response.ErrorDescription);
                await _cacheManager.RemoveObjectAsync("UserInfo");
                _appState.UserInfo.IsLoaded = false;
                await _navigationService.NavigateAsync("LoginPage");
                return "";
            }
            _logger.WriteLine("Refreshing token OK");
            // Tokens are updated in place on the shared user info. The expiry is local time now
            // plus ExpiresIn seconds, so 3600 gives one hour from now. The whole user info is then
            // cached under the same key that the failure path removes.
            _appState.UserInfo.Tokens.AccessToken = response.AccessToken;
            _appState.UserInfo.Tokens.RefreshToken = response.RefreshToken;
            _appState.UserInfo.Tokens.ExpirationDate = DateTime.Now.AddSeconds(response.ExpiresIn);
            await _cacheManager.InsertObjectAsync<IUserInfo>("UserInfo", _appState.UserInfo);

            return response.AccessToken;
        }

        public async Task<TokenResponse> RequestPasswordTokenAsync(string userName, string password)
        {
            // Resource-owner password grant on the identity client. offline_access is the OpenID
            // Connect scope that asks for a refresh token. The response is returned as is, errors
            // included, so the caller must check IsError.
            return await _httpIdentityClient.RequestPasswordTokenAsync(new PasswordTokenRequest
            {
                Address = TokenAddress,
                ClientId = "YOUR_CLIENT_ID",
                ClientSecret = "YOUR_CLIENT_SECRET",
                UserName = userName,
                Password = password,
                Scope = "openid profile fr-mobile-api be-mobile-api de-mobile-api offline_access"
            });
        }

        /// <summary>
        /// Runs the call against the current Api and returns its result. Any exception is caught
        /// and default(T) is returned, such as null for reference types or 0 for int, so callers
        /// must treat that value as failure. The toast is posted to the main thread because the
        /// catch can run off it.
        /// </summary>
        public async Task<T> SafeCallAsync<T>(Func<IApi,Task<T>> action)
        {
            T result = default(T);

            try
            {
                result = await action(this.Api);
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.Toast(new ToastConfig(_locManager["Message_GenericErrorMessage"])
                    {
                        Duration = new TimeSpan(0, 0, 5),
                        Position = ToastPosition.Bottom,
                        MessageTextColor = Color.White,
                        BackgroundColor = Color.Red
                    });
                });
            }

            return result;
        }

        #region IDisposable

        /// <summary>
        /// Removes the UserChangedMessage subscription made in the constructor.
        /// </summary>
        public void Dispose()
        {
            MessagingCenter.Unsubscribe<object,UserChangedMessage>(this, string.Empty);
        }

        #endregion

    }
}
