/*
 * Holds the app-wide session state: connectivity, user settings, configuration, signed-in user and
 * the localised list of message target choices. The constructor resolves the localisation manager
 * first, because building the target choices reads strings from it, then seeds connectivity and
 * subscribes to connectivity events and culture messages. Culture messages rebuild the target
 * choices, and connectivity changes update IsConnected and are broadcast again as
 * ConnectivityChangedMessage. GetApiBase maps the current user context to an API address. Dispose
 * removes both subscriptions.
 */
using System;
using System.Collections.Generic;

using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Interfaces;

using Xamarin.Forms;

using Connectivity = Xamarin.Essentials.Connectivity;
using ConnectivityChangedEventArgs = Xamarin.Essentials.ConnectivityChangedEventArgs;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;

namespace Victoria.DelegateApp.Portable.Models.Common
{
    public class AppState : IAppState, IDisposable
    {
        public bool IsConnected { get; set; }
        public UserSettings UserSettings { get; set; }
        public AppConfig AppConfig { get; set; }
        public IUserInfo UserInfo { get; set; }
        public List<TargetChoice> TargetChoices { get; set; }

        public AppState()
        {
            // The `as` cast leaves _locManager null if the container returns nothing usable, and
            // then InitTargetChoices throws NullReferenceException.
            _locManager = Prism.PrismApplicationBase.Current.Container.Resolve((typeof(ILocalisationManager))) as ILocalisationManager;
            UserInfo = new UserInfo();
            // UserSettings sends a CultureChangedMessage while it is constructed, but AppState
            // only subscribes at the end of this constructor, so that message does not trigger a
            // second InitTargetChoices.
            UserSettings = new UserSettings();
            AppConfig = new AppConfig();
            InitTargetChoices();

            IsConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            MessagingCenter.Subscribe<object, CultureChangedMessage>(this, string.Empty, OnCultureChanged);
        }

        private void InitTargetChoices()
        {
            // Ids are grouped by role: 10 Delegate, 20 Cdg, 30–32 Rs and 40–42 Company. A new list
            // replaces the old one, so code holding the previous list keeps the old display names.
            TargetChoices = new List<TargetChoice>
                {
                    new TargetChoice(10, DelegateType.Delegate, _locManager["Target_MyTeam"]),
                    new TargetChoice(20, DelegateType.Cdg, _locManager["Target_MyTeam"]),
                    new TargetChoice(30, DelegateType.Rs, _locManager["Target_MySector"]),
                    new TargetChoice(31, DelegateType.Rs, _locManager["Target_AllMyTLs"]),
                    new TargetChoice(32, DelegateType.Rs, _locManager["Target_MyTeamOnly"]),
                    new TargetChoice(40, DelegateType.Company, _locManager["Target_Everybody"]),
                    new TargetChoice(41, DelegateType.Company, _locManager["Target_AllSLs"]),
                    new TargetChoice(42, DelegateType.Company, _locManager["Target_AllTLs"])
                };
        }

        private void OnCultureChanged(object s, CultureChangedMessage ccm)
        {
            InitTargetChoices();
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // A broadcast goes out on every change, whether the connection was gained or lost, but
            // LastConnectionDate is only stamped when Internet access is reported.
            IsConnected = e.NetworkAccess == NetworkAccess.Internet;

            if (IsConnected)
            {
                UserSettings.LastConnectionDate = DateTime.Now;
            }

            MessagingCenter.Send<object, ConnectivityChangedMessage>(this, string.Empty, new ConnectivityChangedMessage(IsConnected));
        }

        public string GetApiBase()
        {
            string userContext = UserInfo.Current?.Context;
            if (!string.IsNullOrEmpty(AppConfig.ServerBase)) return $"{AppConfig.ServerBase}/{(string.IsNullOrEmpty(userContext) ? "fr" : userContext.ToLower())}/api";
            if(string.IsNullOrEmpty(userContext))
            {
                return AppConfig.FR_API_BASE;
            }

            string api_base;
            // Matching is case-insensitive: "be" and "BE" both give BE_API_BASE, and an unknown
            // value such as "IT" falls back to FR_API_BASE.
            switch (userContext.ToUpper())
            {
                case "FR":
                    api_base = AppConfig.FR_API_BASE;
                    break;
                case "BE":
                    api_base = AppConfig.BE_API_BASE;
                    break;
                case "DE":
                    api_base = AppConfig.DE_API_BASE;
                    break;
                default:
                    api_base = AppConfig.FR_API_BASE;
                    break;
            }

            return api_base;
        }

        private ILocalisationManager _locManager;
        #region IDisposable Support
        public void Dispose()
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            MessagingCenter.Unsubscribe<object, CultureChangedMessage>(this, string.Empty);
        }
        #endregion
    }
}
