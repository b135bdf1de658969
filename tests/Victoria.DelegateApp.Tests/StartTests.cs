/*
 * Checks start-up: a fresh session shows the login page with Dutch labels, and UserSettings falls
 * back to "nl" when the UI culture has no language.
 */
using System.Globalization;
using Victoria.DelegateApp.Portable.Models.Common;
using Xunit;

namespace Victoria.DelegateApp.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppStartsOnTheLoginPageInTheDevicesLanguage()
        {
            using var session = new PhoneSession();

            Assert.True(session.Screen.Contains("=== LoginPage ==="), session.Screen);
            Assert.Contains("Gebruikersnaam", session.Screen);
            Assert.Contains("[Aanmelden]", session.Screen);
        }

        [Fact]
        public void ADeviceWithoutANamedLanguageGetsDutch()
        {
            var culture = CultureInfo.CurrentUICulture;
            // Changes the UI culture and restores it in finally, so later tests on this thread
            // keep the old culture.
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("nl", new UserSettings().CurrentLanguage);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }
    }
}
