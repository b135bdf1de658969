/*
 * Covers start-up, log-in, token refresh, log-out and the version check by restarting a phone
 * session and reading both the screen text and the file cache in the session folder. Cache opens a
 * new FileCacheManager on that folder's cache directory, so tests can read and rewrite the cached
 * user, settings and app config between restarts to stage a start. ExpireToken sets the cached
 * expiry relative to now, and a negative span puts it in the future. The last test calls the user
 * service directly to check how user contexts are built from token claims.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Claims;
using Victoria.DelegateApp.Portable;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Common;
using Victoria.DelegateApp.Portable.Services;
using Xunit;

namespace Victoria.DelegateApp.Tests
{
    public class LoginTests
    {
        static FileCacheManager Cache(PhoneSession session) => new FileCacheManager(Path.Combine(session.Folder, "cache"));

        static UserInfo CachedUser(PhoneSession session) => Cache(session).GetObjectAsync<UserInfo>("UserInfo").Result;

        static void ExpireToken(PhoneSession session, TimeSpan ago)
        {
            var user = CachedUser(session);
            user.Tokens.ExpirationDate = DateTime.Now - ago;
            Cache(session).InsertObjectAsync<IUserInfo>("UserInfo", user).Wait();
        }

        [Fact]
        public void Job1_ARememberedUserStartsOnLandingWithTheCachedTheme()
        {
            using var session = new PhoneSession();
            session.LogIn("alice", rememberMe: true);
            var settings = Cache(session).GetObjectAsync<UserSettings>("UserSettings").Result;
            settings.LastTheme = "Green";
            Cache(session).InsertObjectAsync("UserSettings", settings).Wait();

            var screen = session.Do("restart");

            // IndexOf returns -1 for missing text, so a missing landing page also makes this
            // comparison false.
            Assert.True(screen.IndexOf("=== StartupPage ===") < screen.IndexOf("=== LandingPage ==="), screen);
            Assert.Contains("Hallo Alice Martin!", screen);
            // The Green theme written into the cached settings must be merged into the app
            // resources on restart.
            Assert.Equal(typeof(ResourcesGreen), session.Phone.App.Resources.MergedWith);
        }

        [Fact]
        public void Job2_LogInInFrenchRememberedSkipsTheLoginNextStart()
        {
            using var session = new PhoneSession();

            // Tapping FR switches the login form to French, which is why the field names that
            // follow are French.
            Assert.Contains("Identifiant", session.Do("tap FR"));
            session.Do("type Identifiant alice", "type Mot de passe pass1234", "tap Se souvenir de moi");
            var screen = session.Do("tap Se connecter");

            Assert.True(screen.StartsWith("=== LandingPage ==="), screen);
            Assert.Contains("Bonjour Alice Martin", screen);
            Assert.Contains("=== LandingPage ===", session.Do("restart"));
        }

        [Fact]
        public void Job17_AnExpiredTokenIsRefreshedAtStartAndTheNewTokensCached()
        {
            using var session = new PhoneSession();
            session.LogIn("alice", rememberMe: true);
            var before = CachedUser(session).Tokens;
            // Eleven minutes past expiry forces a refresh at restart. The store must then have
            // dropped the old refresh token and hold the new one, whose expiry is more than fifty
            // minutes ahead.
            ExpireToken(session, TimeSpan.FromMinutes(11));

            Assert.Contains("Hallo Alice Martin!", session.Do("restart"));

            var after = CachedUser(session).Tokens;
            Assert.NotEqual(before.RefreshToken, after.RefreshToken);
            Assert.True(after.ExpirationDate > DateTime.Now.AddMinutes(50));
            var store = Backend.BackendHost.StoreOf(session.Backend);
            Assert.False(store.RefreshTokens.ContainsKey(before.RefreshToken));
            Assert.True(store.RefreshTokens.ContainsKey(after.RefreshToken));
        }

        [Fact]
        public void LoginErrors_EmptyFieldsSendNothing_AWrongPasswordShowsTheErrorAndItsDetails()
        {
            using var session = new PhoneSession();

            var screen = session.Do("type Gebruikersnaam alice", "tap Aanmelden");
            Assert.Contains("Onjuiste gebruikersnaam of wachtwoord", screen);
            // With the password left empty, the error shows and no log-in reaches the backend, so
            // the store holds no refresh token.
            Assert.Empty(Backend.BackendHost.StoreOf(session.Backend).RefreshTokens);

            screen = session.LogIn("alice", password: "wrong");
            Assert.True(screen.StartsWith("=== LoginPage ==="), screen);
            Assert.Contains("Onjuiste gebruikersnaam of wachtwoord", screen);
            screen = session.Do("tap Details");
            // The details alert starts with the same message, followed by a separator and more
            // text.
            Assert.Contains("alert: Onjuiste gebruikersnaam of wachtwoord | ", screen);
        }

        [Fact]
        public void StartAndLogout_WithoutRememberMeOrAfterLogoutTheAppStartsOnLogin()
        {
            using var session = new PhoneSession();
            session.LogIn("alice");
            // Without remember-me nothing carries over to the next start. Logging out after
            // remember-me clears the cached user, so the next start also lands on login.
            Assert.Contains("=== LoginPage ===", session.Do("restart"));

            session.LogIn("alice", rememberMe: true);
            Assert.True(session.Do("menu", "tap Afmelden").StartsWith("=== LoginPage ==="), session.Screen);
            Assert.Null(CachedUser(session));
            Assert.Contains("=== LoginPage ===", session.Do("restart"));
        }

        [Fact]
        public void VersionCheck_AStaleCachedMinimumIsCheckedAgainstTheServer_AnOldBuildStaysOnStartup()
        {
            using var session = new PhoneSession();
            session.LogIn("alice", rememberMe: true);
            var config = Cache(session).GetObjectAsync<AppConfig>("AppConfig").Result;
            // Even with the cached minimum raised far above any build, restart still reaches the
            // landing page, so the server's minimum is the one that decides.
            config.MinVersionToRun = 999999;
            Cache(session).InsertObjectAsync("AppConfig", config).Wait();
            Assert.Contains("Hallo Alice Martin!", session.Do("restart"));

            session.Do("menu", "tap Afmelden");
            session.LogIn("olivier", rememberMe: true);
            var screen = session.Do("restart");
            // For this user the start stops on the start-up page with the too-old message and
            // never reaches the landing page.
            Assert.True(screen.Contains("=== StartupPage ===\nDeze versie van de app is te oud."), screen);
            Assert.DoesNotContain("LandingPage", screen);
        }

        [Fact]
        public void RefreshDecision_ATokenValidOverTenMinutesIsKept_ARecentlyExpiredOneIsRefreshed_ARefusedRefreshGoesToLogin()
        {
            using var session = new PhoneSession();
            session.LogIn("alice", rememberMe: true);
            var before = CachedUser(session).Tokens;
            // An expiry fifteen minutes ahead is more than ten minutes away, so the same refresh
            // token is kept. Five minutes past expiry triggers a refresh.
            ExpireToken(session, TimeSpan.FromMinutes(-15));
            session.Do("restart");
            Assert.Equal(before.RefreshToken, CachedUser(session).Tokens.RefreshToken);

            ExpireToken(session, TimeSpan.FromMinutes(5));
            session.Do("restart");
            Assert.NotEqual(before.RefreshToken, CachedUser(session).Tokens.RefreshToken);

            // With the store's refresh tokens cleared, the refresh is refused, so the start ends
            // on the login button and the cached user is removed.
            Backend.BackendHost.StoreOf(session.Backend).RefreshTokens.Clear();
            ExpireToken(session, TimeSpan.FromMinutes(11));
            var screen = session.Do("restart");

            Assert.True(screen.TrimEnd().EndsWith("[Aanmelden]"), screen);
            Assert.Null(CachedUser(session));
        }

        [Fact]
        public void UserContexts_FromTheTokensClaims()
        {
            using var session = new PhoneSession();
            var services = (UserServices)session.Phone.App.Container.Resolve(typeof(IUserServices));
            var appState = (IAppState)session.Phone.App.Container.Resolve(typeof(IAppState));

            // Each userid claim becomes a context in claim order, and the one named by
            // defaultuserid is flagged as default and made current.
            Assert.True(services.BuildUserContexts("berthe", new[] { new Claim("userid", "FR1010"), new Claim("userid", "BE2010"), new Claim("defaultuserid", "BE2010") }));
            Assert.Equal(new[] { "FR1010", "BE2010" }, appState.UserInfo.UserContexts.Select(c => c.UserId));
            Assert.Equal("BE2010", appState.UserInfo.Current.UserId);
            Assert.True(appState.UserInfo.UserContexts[1].IsDefault && !appState.UserInfo.UserContexts[0].IsDefault);
            Assert.False(appState.UserInfo.IsSupport);

            // Here defaultuserid names an id that is not listed, so the listed id stays current.
            // The support claim set to true marks the user as support.
            Assert.True(services.BuildUserContexts("sophie", new[] { new Claim("userid", "FR1004"), new Claim("defaultuserid", "FR9999"), new Claim("victoriapro-support", "true") }));
            Assert.Equal("FR1004", appState.UserInfo.Current.UserId);
            Assert.True(appState.UserInfo.IsSupport);

            // Claims without any userid make BuildUserContexts return false.
            Assert.False(services.BuildUserContexts("nobody", new[] { new Claim("sub", "nobody") }));
        }
    }
}
