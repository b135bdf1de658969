/*
 * A DelegatingHandler that sets the language and bearer token on each outgoing request and then
 * passes it to a fixed native inner handler. The language comes from the localisation manager's
 * current culture, or else from the user settings in app state. The access token is read from app
 * state on every call, so a token stored there is used by the next request without rebuilding the
 * handler. The refresh delegate is awaited only after a 401, and it decides whether a second send
 * happens.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Victoria.DelegateApp.Portable.Interfaces;

namespace Victoria.DelegateApp.Portable.Infrastructure
{
    /// <summary>
    /// Adds the user's access token and language to every API call. On a 401 it asks for a new
    /// access token once and, when it gets one, sends the call again with it.
    /// </summary>
    public class AuthenticatedHttpClientHandler : DelegatingHandler
    {
        private readonly IAppState _appState;
        private readonly ILocalisationManager _locManager;
        private readonly Func<Task<string>> _refreshToken;

        /// <summary>
        /// The inner handler is always a new NativeMessageHandler. A null refreshToken turns off
        /// the 401 retry.
        /// </summary>
        public AuthenticatedHttpClientHandler(IAppState appState, ILocalisationManager locManager, Func<Task<string>> refreshToken)
            : base(new ModernHttpClient.NativeMessageHandler())
        {
            _appState = appState;
            _locManager = locManager;
            _refreshToken = refreshToken;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // If any link in the chain is null, language becomes null and the user settings are
            // tried instead.
            var language = _locManager?.Loc?.CurrentCulture?.Name;
            if (string.IsNullOrEmpty(language))
            {
                language = _appState.UserSettings?.CurrentLanguage;
            }
            if (!string.IsNullOrEmpty(language))
            {
                // Clearing first leaves exactly one Accept-Language value, replacing any value the
                // request already had.
                request.Headers.AcceptLanguage.Clear();
                request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(language));
            }

            // A null or empty token removes the Authorization header rather than sending "Bearer"
            // with nothing after it.
            SetToken(request, _appState.UserInfo?.Tokens?.AccessToken);

            var response = await base.SendAsync(request, cancellationToken);

            // There is at most one retry: the second response is returned as it is, even if it is
            // also 401. If the refresh gives an empty token, the original 401 response goes back
            // to the caller.
            if (response.StatusCode == HttpStatusCode.Unauthorized && _refreshToken != null)
            {
                var token = await _refreshToken();
                if (!string.IsNullOrEmpty(token))
                {
                    // The first response is replaced and never reaches the caller, so it is
                    // disposed here.
                    response.Dispose();
                    SetToken(request, token);
                    response = await base.SendAsync(request, cancellationToken);
                }
            }

            return response;
        }

        private static void SetToken(HttpRequestMessage request, string token)
        {
            request.Headers.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
        }
    }
}
