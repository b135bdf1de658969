/*
 * Signs a user in with a password token, turns the access token's claims into user contexts on the
 * shared app state, and then loads the server profile that fills in the current context, the app
 * config, the user settings and the cached turnover data. The order matters: BuildUserContexts
 * must set UserInfo.Current before LoadProfileAsync, because the profile request reads
 * Current.DelegateId. RebuildApiWithBase is called after every change of user or tokens. ConnectAs
 * switches to another user id in place and restores the previous one whenever that fails. The
 * cache loaders restore the saved user info, settings and config at startup, and LogoutAsync
 * removes the saved user info.
 */
using Com.OneSignal;
using IdentityModel.Client;
using Microsoft.AppCenter.Crashes;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Common;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.Services
{
    public class UserServices : BaseServices, IUserServices
    {
        /// <summary>
        /// Used only by LoadProfileAsync, to send the user back to the login page when no profile
        /// comes back.
        /// </summary>
        private readonly INavigationService _navigationService;
        public bool IsAuthenticated { get; set; }
        public UserServices(
            ICacheManager cacheManager,
            ILogger logger,
            IAppState appState,
            INavigationService navigationService,
            IApiRepository apiRepository)
            : base(cacheManager, logger, appState, apiRepository)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Returns false on a token error, when no current context can be chosen from the claims,
        /// or when the profile fails to load. Returns true only after all three steps succeed.
        /// </summary>
        public async Task<bool> LoginAsync(string userName, string password, bool rememberMe)
        {
            var tokenResponse = await _apiRepository.RequestPasswordTokenAsync(userName, password);

            if (tokenResponse.IsError)
            {
                // Only the first five characters of the user name go into the error event, so
                // "abcdefgh" is sent as "abcde". An empty or null name sends no event at all.
                if (!string.IsNullOrEmpty(userName))
                {
                    _eventTracker.SendEvent("Error_Login", new Dictionary<string, string>
                    {
                        { "UserName", userName.Length > 5 ? userName.Substring(0, 5): userName },
                        { "Message", tokenResponse.Error }
                    });
                }
                return false;
            }

            var jwtToken = new JwtSecurityTokenHandler().ReadToken(tokenResponse.AccessToken) as JwtSecurityToken;
            // This must run before the profile load because it sets UserInfo.Current, which the
            // profile request depends on.
            if (!BuildUserContexts(userName, jwtToken.Claims)) { return false; }
            _appState.UserInfo.Tokens = new UserTokens
            {
                AccessToken = tokenResponse.AccessToken,
                RefreshToken = tokenResponse.RefreshToken,
                IdentityToken = tokenResponse.IdentityToken,
                ExpirationDate = DateTime.Now.AddSeconds(tokenResponse.ExpiresIn)
            };

            _appState.UserInfo.LastLoginDate = DateTime.Now;

            // Runs after the tokens and current context are stored and before the profile request.
            _apiRepository.RebuildApiWithBase();

            // UserId was just set by SetCurrentUserContext. LoadProfileAsync only stores it as
            // LoginUserId; the request itself goes by the current context.
            if (!await LoadProfileAsync(_appState.UserInfo.UserId)) { return false; }

            // Remember Me checked, save UserInfo to LocalCache
            if (rememberMe)
                await SaveUserInfoToLocalCacheAsync();

            return true;
        }

        /// <summary>
        /// Returns true only when a profile comes back for an active user. A null profile logs out
        /// and navigates to the login page. An exception is reported to Crashes and also yields
        /// false.
        /// </summary>
        public async Task<bool> LoadProfileAsync(string userId)
        {
            try
            {
                var userProfile = await _apiRepository.SafeCallAsync(api => api.GetProfileAsync(_appState.UserInfo.Current.DelegateId));
                if (userProfile != null)
                {
                    // Utilisateur non actif ou supprimé
                    if (!userProfile.UserData.IsActive)
                    {
                        // An inactive user clears every cache entry and sets the IsActive push tag
                        // to false before failing. The in-memory state is left as it is.
                        await _cacheManager.InvalidateAll();
                        OneSignal.Current.SendTag("IsActive", "false");

                        return false;
                    }

                    // The server can demand a cache purge. It runs before the new AppConfig,
                    // settings and turnovers are written below, so those entries survive it.
                    if (userProfile.AppConfig.MustInvalidateCache)
                    {
                        await _cacheManager.InvalidateAll();
                    }

                    UpdateAppConfig(userProfile.AppConfig);

                    UpdateUserContext(userProfile.UserData);

                    // Mettre à jour l'utilisateur
                    _appState.UserInfo.LoginUserId = userId;

                    // Save AppConfig
                    await _cacheManager.InsertObjectAsync("AppConfig", _appState.AppConfig);

                    #region UserSettings

                    // Save UserSettings
                    if (_appState.UserSettings.LastPeriod != userProfile.CurrentPeriod)
                    {
                        _appState.UserSettings.LastPeriod = userProfile.CurrentPeriod;
                        await _cacheManager.InsertObjectAsync("UserSettings", _appState.UserSettings);
                    }

                    #endregion

                    #region Turnovers
                    if (userProfile.DashboardResponse != null)
                    {
                        var expiration = DateTimeOffset.Now.AddDays(10);
                        // With UserId "42" and CurrentPeriod 7 the key is "42_Turnovers_7". The
                        // entry expires after ten days.
                        string persistentKey = $"{_appState.UserInfo.UserId}_Turnovers_{userProfile.CurrentPeriod}";

                        await _cacheManager.InsertObjectAsync(persistentKey, userProfile.DashboardResponse, expiration);
                        _logger.WriteLine(persistentKey + " inserted into cache");
                    }

                    #endregion

                    // Firstname comes from UpdateUserContext above, which sets it only when the
                    // full name has more than one word.
                    OneSignal.Current.SendTags(new Dictionary<string, string>
                    {
                        { "Context", _appState.UserInfo.Current.Context },
                        { "DelegateId", userProfile.UserData.DelegateId.ToString() },
                        { "DelegateType", ((short)userProfile.UserData.DelegateType).ToString() },
                        { "CdgId", userProfile.UserData.CdgId.ToString() },
                        { "RsId", userProfile.UserData.RsId.ToString() },
                        { "CompanyId", userProfile.UserData.CompanyId.ToString() },
                        { "IsActive", userProfile.UserData.IsActive.ToString() },
                        { "Language", userProfile.UserData.Language },
                        { "Firstname", _appState.UserInfo.Current.FirstName },
                    });

                    OneSignal.Current.SetExternalUserId(_appState.UserInfo.UserId);

                    return true;
                }

                // LogoutAsync only removes the cached UserInfo, and then the navigation resets the
                // stack to the login page.
                await LogoutAsync();
                await _navigationService.NavigateAsync("/LoginPage");

                return false;
            }
            catch (Exception e)
            {
                // The exception is reported with the user id, and the method returns false without
                // logging out.
                Crashes.TrackError(e, new Dictionary<string, string>
                {
                    { "Process", "LoadProfile" },
                    { "UserId", _appState.UserInfo.UserId }
                });
                return false;
            }
        }

        /// <summary>
        /// Saves the current UserId and context, then switches to a fresh context holding only the
        /// target id and fetches that profile. If the profile is null, the user is inactive, or
        /// anything throws, the old values are restored and the API is rebuilt again. Unlike
        /// LoadProfileAsync, it writes no AppConfig or settings to the cache, sends no push tags,
        /// and does not add the new context to UserContexts.
        /// </summary>
        public async Task<bool> ConnectAs(string userId)
        {
            var oldUserId = _appState.UserInfo.UserId;
            var oldCurrent = _appState.UserInfo.Current;
            try
            {
                _appState.UserInfo.UserId = userId;
                _appState.UserInfo.Current = new UserContext { UserId = userId };
                _apiRepository.RebuildApiWithBase();
                var userProfile = await _apiRepository.SafeCallAsync(api => api.GetProfileAsync(_appState.UserInfo.Current.DelegateId));
                if (userProfile != null)
                {
                    // The event is sent before the active check, so inactive targets are tracked
                    // too.
                    _eventTracker.SendEvent("Config_ConnectAs", "DelegateId", _appState.UserInfo.UserId);
                    if (!userProfile.UserData.IsActive)
                    {
                        _appState.UserInfo.UserId = oldUserId;
                        _appState.UserInfo.Current = oldCurrent;
                        _apiRepository.RebuildApiWithBase();
                        return false;
                    }

                    UpdateAppConfig(userProfile.AppConfig);

                    UpdateUserContext(userProfile.UserData);
                    // The flag is set on the new context object created above, so the previous
                    // context stays unflagged.
                    _appState.UserInfo.Current.IsConnectedAs = true;

                    if (_appState.UserSettings.LastPeriod != userProfile.CurrentPeriod)
                    {
                        // LastPeriod is changed in memory only; it is not saved to the cache here.
                        _appState.UserSettings.LastPeriod = userProfile.CurrentPeriod;
                    }

                    #region Turnovers
                    if (userProfile.DashboardResponse != null)
                    {
                        var expiration = DateTimeOffset.Now.AddDays(10);
                        string persistentKey = $"{_appState.UserInfo.UserId}_Turnovers_{userProfile.CurrentPeriod}";

                        await _cacheManager.InsertObjectAsync(persistentKey, userProfile.DashboardResponse, expiration);
                        _logger.WriteLine(persistentKey + " inserted into cache");
                    }

                    #endregion
                    
                    return true;
                }
                // A null profile restores the previous user but, unlike LoadProfileAsync, neither
                // logs out nor navigates.
                _appState.UserInfo.UserId = oldUserId;
                _appState.UserInfo.Current = oldCurrent;
                _apiRepository.RebuildApiWithBase();
                return false;
            }
            catch (Exception e)
            {
                // The reported UserId is still the target id, because the old value is restored
                // only after this call.
                Crashes.TrackError(e, new Dictionary<string, string>
                {
                    { "Process", "ConnectAs" },
                    { "UserId", _appState.UserInfo.UserId }
                });
                _appState.UserInfo.UserId = oldUserId;
                _appState.UserInfo.Current = oldCurrent;
                _apiRepository.RebuildApiWithBase();
                return false;
            }
        }

        /// <summary>
        /// Copies the profile onto UserInfo.Current and broadcasts the change. Returns false and
        /// does nothing when there is no current context.
        /// </summary>
        public bool UpdateUserContext(Dtos.UserDataDto userData)
        {
            var ui = _appState.UserInfo.Current;
            if (ui != null)
            {
                ui.CdgId = userData.CdgId;
                ui.RsId = userData.RsId;
                ui.CompanyId = userData.CompanyId;
                ui.DelegateType = userData.DelegateType;
                ui.FullName = userData.FullName;
                // Falls back to "empty.jpg" when the path has no file name. Both "images/" and
                // null give an empty or null GetFileName.
                ui.ProfileImage = string.IsNullOrEmpty(Path.GetFileName(userData.ProfileImage)) ? "empty.jpg" : userData.ProfileImage;
                ui.IsActive = userData.IsActive;
                ui.Language = userData.Language;
                ui.LastChallengeId = userData.LastChallengeId;
                ui.IsPerformingVics = userData.IsPerformingVics;
                ui.IsLoaded = true;
                ui.IsActive = true;

                // With "Ana Lima" the first name becomes "Ana". A one-word name leaves FirstName
                // unchanged.
                var fullName = userData.FullName.Split(' ');
                if (fullName.Length > 1)
                    ui.FirstName = fullName[0].Trim();

                _appState.UserInfo.IsLoaded = true;
                SendUserChangedMessage(_appState.UserInfo);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the server config onto the existing AppConfig object, so other holders of that
        /// object see the new values. Returns false when AppConfig is null.
        /// </summary>
        public bool UpdateAppConfig(Models.Dto.AppConfigDto appConfig)
        {
            var config = _appState.AppConfig;
            if (config != null)
            {
                config.IntranetUrl = appConfig.IntranetUrl;
                config.ArticlePicturePath = appConfig.ArticlePicturePath;
                config.ProfileImagePath = appConfig.ProfileImagePath;
                config.NewsBlobPath = appConfig.NewsBlobPath;
                config.LastResourceUpdateDate = appConfig.LastResourceUpdateDate;
                config.MinVersionToRun = appConfig.MinVersionToRun;
                config.MustInvalidateCache = appConfig.MustInvalidateCache;
                config.LastResourceUpdateDate = appConfig.LastResourceUpdateDate;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing until user info is loaded. A token expiring at 10:05 is refreshed when
        /// checked at 10:00, because 10:05 is earlier than 10:10.
        /// </summary>
        public async Task RefreshTokenIfNeededAsync()
        {
            if (_appState.UserInfo.IsLoaded)
            {
                if (_appState.UserInfo.Tokens.ExpirationDate < DateTime.Now.AddMinutes(10))
                {
                    _eventTracker.SendEvent("Config_RefreshTokenAsked", "DelegateId", _appState.UserInfo.UserId);
                    await _apiRepository.RefreshTokenAsync();
                }
            }
        }

        /// <summary>
        /// Subscribers must register with sender type object and an empty message name to receive
        /// this.
        /// </summary>
        private void SendUserChangedMessage(Interfaces.IUserInfo userInfo)
        {
            App.CurrentContext = userInfo.Current.Context;
            _eventTracker.SetUserId(userInfo.UserId, userInfo.Current.Context);
            MessagingCenter.Send<object, Victoria.DelegateApp.Portable.Infrastructure.Messages.UserChangedMessage>(this, string.Empty, new Victoria.DelegateApp.Portable.Infrastructure.Messages.UserChangedMessage(userInfo));
        }

        /// <summary>
        /// Restores identity, tokens and contexts from the cached UserInfo and reselects the
        /// current context by the saved UserId. The message is sent with the cached object rather
        /// than the app-state instance. Returns false when nothing is cached.
        /// </summary>
        public async Task<bool> LoadUserInfoFromCacheAsync()
        {
            var userInfoCached = await _cacheManager.GetObjectAsync<UserInfo>("UserInfo");
            if (userInfoCached != null)
            {
                _appState.UserInfo.UserId = userInfoCached.UserId;
                _appState.UserInfo.Tokens = userInfoCached.Tokens;

                _appState.UserInfo.UserContexts = userInfoCached.UserContexts;
                _appState.UserInfo.IsSupport = userInfoCached.IsSupport;
                _appState.UserInfo.UserName = userInfoCached.UserName;
                _appState.UserInfo.LastLoginDate = userInfoCached.LastLoginDate;
                _appState.UserInfo.SetCurrentUserContext(userInfoCached.UserId);
                _appState.UserInfo.IsLoaded = true;
                SendUserChangedMessage(userInfoCached);
            }
            else
            {
                _appState.UserInfo.IsLoaded = false;
            }

            return _appState.UserInfo.IsLoaded;

        }
        /// <summary>
        /// Always returns true; fresh default settings are used when nothing is cached.
        /// </summary>
        public async Task<bool> LoadUserSettingsFromCacheAsync()
        {
            var userSettingsCached = await _cacheManager.GetObjectAsync<UserSettings>("UserSettings");
            if (userSettingsCached != null)
            {
                _appState.UserSettings = userSettingsCached;
            }
            else
            {
                _appState.UserSettings = new UserSettings();
            }
            return true;
        }

        /// <summary>
        /// Copies the cached values into the existing AppConfig, leaving it unchanged when nothing
        /// is cached. Always returns true.
        /// </summary>
        public async Task<bool> LoadAppConfigFromCacheAsync()
        {
            var appConfigCached = await _cacheManager.GetObjectAsync<AppConfig>("AppConfig");

            if (appConfigCached != null)
            {
                _appState.AppConfig.IntranetUrl = appConfigCached.IntranetUrl;
                _appState.AppConfig.ArticlePicturePath = appConfigCached.ArticlePicturePath;
                _appState.AppConfig.ProfileImagePath = appConfigCached.ProfileImagePath;
                _appState.AppConfig.NewsBlobPath = appConfigCached.NewsBlobPath;
                _appState.AppConfig.LastResourceUpdateDate = appConfigCached.LastResourceUpdateDate;
                _appState.AppConfig.MinVersionToRun = appConfigCached.MinVersionToRun;
                _appState.AppConfig.MustInvalidateCache = appConfigCached.MustInvalidateCache;
            }
            return true;
        }

        public async Task SaveUserInfoToLocalCacheAsync()
        {
            // The whole UserInfo, tokens included, is stored under the key that
            // LoadUserInfoFromCacheAsync reads and LogoutAsync removes.
            await _cacheManager.InsertObjectAsync("UserInfo", _appState.UserInfo);
        }

        /// <summary>
        /// Creates one context per "userid" claim and marks the default one. It then sets the
        /// support flag and user name and selects the current context, returning whether one was
        /// selected.
        /// </summary>
        public bool BuildUserContexts(string userName, IEnumerable<System.Security.Claims.Claim> claims)
        {
            var userIds = claims.Where(w => w.Type == "userid").Select(s => s.Value).ToList();
            var defaultUserId = claims.FirstOrDefault(w => w.Type == "defaultuserid")?.Value;

            // A default missing from the list falls back to the first id. With claims userid A and
            // B and defaultuserid C, A becomes the default. With no userid claims the default
            // becomes null.
            if (!userIds.Contains(defaultUserId))
                defaultUserId = userIds.FirstOrDefault();

            _appState.UserInfo.UserContexts = new List<UserContext>();

            // Duplicate userid claims produce duplicate contexts, and each one is marked default
            // if its id matches.
            foreach (var userId in userIds)
            {
                _appState.UserInfo.UserContexts.Add(new UserContext
                {
                    UserId = userId,
                    IsDefault = (userId == defaultUserId)
                });
            }

            // Either an admin or a support claim type sets the flag; claim values are ignored.
            _appState.UserInfo.IsSupport = claims.Any(a => a.Type == "victoriapro-admin" || a.Type == "victoriapro-support");
            _appState.UserInfo.UserName = userName;
            _appState.UserInfo.SetCurrentUserContext(defaultUserId);

            return _appState.UserInfo.Current != null;
        }

        /// <summary>
        /// Only the cached UserInfo is removed; the in-memory app state and tokens are left
        /// untouched.
        /// </summary>
        public async Task LogoutAsync()
        {
            await _cacheManager.RemoveObjectAsync("UserInfo");
        }
    }
}
