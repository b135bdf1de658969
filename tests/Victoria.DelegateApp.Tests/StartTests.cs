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
    }
}
