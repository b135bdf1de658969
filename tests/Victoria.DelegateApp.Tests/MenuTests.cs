/*
 * Each test signs in a seeded user through a phone session and reads back the screen text and the
 * app state. The checks cover the menu items per role, switching the theme and keeping it across
 * restarts, and switching language and account. They also cover support sign-in as another id, its
 * error cases, and its effect on the active account. Some tests rewrite the cached settings in the
 * session folder before a restart to stage a theme, and some remove a person from the backend
 * store to force an error.
 */
using System.IO;
using Prism;
using Prism.Ioc;
using Victoria.DelegateApp.Portable;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Common;
using Victoria.DelegateApp.Portable.Services;
using Xunit;

namespace Victoria.DelegateApp.Tests
{
    /// <summary>
    /// The menu and its themes, the landing page, the settings and the support page.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Resolved on each access from the running container, so it reflects whichever account the
        /// last command left active.
        /// </summary>
        static IUserInfo User => PrismApplicationBase.Current.Container.Resolve<IAppState>().UserInfo;

        [Fact]
        public void Job3_TheMenuOpensItsPagesAndKeepsTheThemeForTheNextStart()
        {
            using var session = new PhoneSession();
            session.LogIn("alice", rememberMe: true);

            var menu = session.Do("menu");
            Assert.Contains("Alice Martin", menu);
            // The menu header carries the user's name and a picture loaded over http.
            Assert.Contains("(image http://", menu);
            Assert.Contains("=== Nieuws ===", session.Do("tap Nieuws"));

            // Tapping Green merges the green resources at once. After restart they are merged
            // again, and the cache holds Green as the last theme.
            session.Do("menu", "tap Green");
            Assert.Equal(typeof(ResourcesGreen), session.Phone.App.Resources.MergedWith);
            session.Do("restart");
            Assert.Equal(typeof(ResourcesGreen), session.Phone.App.Resources.MergedWith);
            Assert.Equal("Green", new FileCacheManager(Path.Combine(session.Folder, "cache")).GetObjectAsync<UserSettings>("UserSettings").Result.LastTheme);
        }

        [Fact]
        public void Job4_LandingWelcomesTheUserAndItsTilesOpenTheirPages()
        {
            using var session = new PhoneSession();
            var landing = session.LogIn("alice");
            Assert.Contains("Hallo Alice Martin!", landing);
            Assert.Contains("Brons", landing);

            // The dashboard tile first raises a beta alert, which must be answered before the next
            // tile can be tapped.
            Assert.Contains("alert: Beta version", session.Do("tap picto_dashboard.png"));
            session.Do("answer Ok");
            Assert.Contains("=== Demo's ===", session.Do("tap picto_demos.png"));
        }

        [Fact]
        public void Job14_SettingsChangeTheLanguageShowTheVersionAndSwitchToTheOtherUserId()
        {
            using var session = new PhoneSession();
            session.LogIn("berthe", rememberMe: true);

            // FR renames the settings page. Picking BE2010 and switching account greets that
            // account in French and makes it current, and a restart keeps the French greeting.
            Assert.Contains("V. 1.0", session.Do("menu", "tap Instellingen"));
            Assert.Contains("=== Paramètres ===", session.Do("tap FR"));
            session.Do("tap BE2010");
            Assert.Contains("Bonjour Berthe Deuxpays", session.Do("tap Changer de compte"));
            Assert.Equal("BE2010", User.Current.UserId);

            Assert.Contains("Bonjour", session.Do("restart"));
            // Clearing the cache from settings ends on the login page.
            Assert.Contains("=== LoginPage ===", session.Do("menu", "tap Paramètres", "tap Vider le cache"));
        }

        [Fact]
        public void Job15_SupportConnectsAsTheTypedIdAndLogoutReturnsToOnesOwnAccount()
        {
            using var session = new PhoneSession();
            session.LogIn("sophie");

            session.Do("menu", "tap Support");
            // A bare number gets the FR prefix from the current context, and confirming signs in
            // as that id. Logging out returns to the support user's own menu and id, FR1004.
            Assert.Contains("FR1001", session.Do("type UserId 1001"));
            Assert.Contains("Hallo Alice Martin!", session.Do("tap Bevestigen"));

            var menu = session.Do("menu", "tap Afmelden");
            Assert.Contains("Sophie Support", menu);
            Assert.Contains("Toewijzingen", menu);
            Assert.Equal("FR1004", User.UserId);
        }

        [Fact]
        public void TheMenuAndLandingShowTheItemsOfTheUsersRole()
        {
            using var session = new PhoneSession();

            // The assignment user sees assignments and kit availability but no support item. The
            // next user sees neither demos nor contacts, and the last sees demos but not
            // assignments.
            session.LogIn("romain");
            var menu = session.Do("menu");
            Assert.Contains("Toewijzingen", menu);
            Assert.Contains("Beschikbaarheid kits", menu);
            Assert.DoesNotContain("Support", menu);

            session.Do("tap Afmelden");
            var landing = session.LogIn("charles");
            Assert.DoesNotContain("Demo's", landing);
            Assert.DoesNotContain("Beschikbaarheid kits", landing);
            menu = session.Do("menu");
            Assert.DoesNotContain("Contacten", menu);
            Assert.DoesNotContain("Toewijzingen", menu);

            session.Do("tap Afmelden");
            session.LogIn("alice");
            menu = session.Do("menu");
            Assert.Contains("Demo's", menu);
            Assert.DoesNotContain("Toewijzingen", menu);
        }

        [Fact]
        public void AnUnknownThemeFallsBackToBlue()
        {
            using var session = new PhoneSession();
            session.LogIn("alice", rememberMe: true);
            var cache = new FileCacheManager(Path.Combine(session.Folder, "cache"));
            var settings = cache.GetObjectAsync<UserSettings>("UserSettings").Result;
            settings.LastTheme = "Orange";
            cache.InsertObjectAsync("UserSettings", settings).Wait();

            session.Do("restart");

            // A theme name that has no matching resources falls back to blue on restart.
            Assert.Equal(typeof(ResourcesBlue), session.Phone.App.Resources.MergedWith);
            Assert.Equal("Blue", App.CurrentTheme.Name);
        }

        [Fact]
        public void SupportIdsTakeTheCurrentContextAndUnknownOnesShowTheErrorAndKeepTheUser()
        {
            using var session = new PhoneSession();
            session.LogIn("sophie");
            session.Do("menu", "tap Support");

            // Confirming with nothing typed stays on the page without an error. A typed prefix is
            // upper-cased, while a bare number gets FR.
            var nothingTyped = session.Do("tap Bevestigen");
            Assert.Contains("=== Support ===", nothingTyped);
            Assert.DoesNotContain("ongeldig", nothingTyped);
            Assert.Contains("BE123", session.Do("type UserId be123"));
            Assert.Contains("FR123", session.Do("type UserId 123"));
            Assert.Contains("Deze gebruikers-ID is ongeldig.", session.Do("tap Bevestigen"));

            // After a successful sign-in as FR1001, an unknown id shows the error, but the account
            // signed in before stays active, as the start page greeting shows.
            session.Do("type UserId 1001", "tap Bevestigen", "menu", "tap Support", "type UserId 999");
            Assert.Contains("Deze gebruikers-ID is ongeldig.", session.Do("tap Bevestigen"));
            Assert.Contains("Hallo Alice Martin!", session.Do("menu", "tap Start"));

            // An inactive user is refused too, and the connection stays as it was.
            Assert.Contains("Deze gebruikers-ID is ongeldig.", session.Do("menu", "tap Support", "type UserId 1011", "tap Bevestigen"));
            Assert.Contains("Hallo Alice Martin!", session.Do("menu", "tap Start"));
        }

        [Fact]
        public void AnOtherUserIdTheBackendDoesNotKnowShowsTheError()
        {
            using var session = new PhoneSession();
            session.LogIn("berthe");
            // Removing BE2010 from the backend's people makes the account switch fail, so the
            // error shows and FR1010 stays current.
            global::Backend.BackendHost.StoreOf(session.Backend).People.Remove("BE2010");

            session.Do("menu", "tap Instellingen", "tap BE2010");
            var screen = session.Do("tap Account wisselen");

            Assert.Contains("Deze gebruikers-ID is ongeldig.", screen);
            Assert.Equal("FR1010", User.UserId);
        }
    }
}
