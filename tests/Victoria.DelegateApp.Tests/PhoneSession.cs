using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Phone;

namespace Victoria.DelegateApp.Tests
{
    /// <summary>
    /// A fresh backend and a phone with an empty storage, as a user would start them.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        public WebApplication Backend { get; }
        public Handset Phone { get; }
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "phone-tests", Guid.NewGuid().ToString("N"));
        public string Screen { get; private set; }

        public PhoneSession()
        {
            Backend = global::Backend.BackendHost.StartAsync().GetAwaiter().GetResult();
            Phone = new Handset(Folder, global::Backend.BackendHost.Address(Backend));
            Screen = Phone.Start();
        }

        public string Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                Screen = command == "restart" ? Phone.Start() : Phone.Do(command);
            }
            return Screen;
        }

        /// <summary>
        /// Logs in on the login page (in Dutch, the language of a phone set to English) with the seed password.
        /// </summary>
        public string LogIn(string user, bool rememberMe = false, string password = "pass1234")
        {
            Do($"type Gebruikersnaam {user}", $"type Wachtwoord {password}");
            if (rememberMe) Do("tap Onthoud mij");
            return Do("tap Aanmelden");
        }

        public void Dispose()
        {
            DeviceStandIn.PhoneScreen.SetOnline(true);
            Backend.StopAsync().GetAwaiter().GetResult();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
