/*
 * Keeps the app's localized resources in step with culture-change messages. The constructor
 * creates the resource holder and subscribes to the messaging center, and each message records the
 * language and switches the resource culture. Lookups go through the indexer.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Infrastructure;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;

namespace Victoria.DelegateApp.Portable.Services
{
    public class LocalisationManager : ILocalisationManager
    {
        public LocalizedResources Loc { get; private set; }

        public LocalisationManager()
        {
            Loc = new LocalizedResources(null);

            // Only messages sent with an object sender type and an empty message name reach this
            // handler.
            MessagingCenter.Subscribe<object, CultureChangedMessage>(this, string.Empty, OnCultureChanged);
        }

        private void OnCultureChanged(object obj, CultureChangedMessage ccm)
        {

            // Set before the switch, so a language code with no case still updates
            // App.CurrentLanguage but leaves the culture unchanged.
            App.CurrentLanguage = ccm.Language;

          
            switch (ccm.Language)
            {
                case "fr":
                    // French follows the context: "BE" gives fr-BE, and any other value gives
                    // fr-FR.
                    if(App.CurrentContext == "BE")
                        Loc.ChangeCulture(new CultureInfo("fr-BE"));
                    else
                        Loc.ChangeCulture(new CultureInfo("fr-FR"));
                    break;
                case "nl":
                    Loc.ChangeCulture(new CultureInfo("nl-BE"));
                    break;
                case "de":
                    Loc.ChangeCulture(new CultureInfo("de-DE"));
                    break;
            }
            
            
        }

        /// <summary>
        /// Returns the key itself when Loc is null or the lookup yields null.
        /// </summary>
        public string this[string key] => Loc?[key] ?? key;
    }
}
