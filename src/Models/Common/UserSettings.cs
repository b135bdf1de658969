/*
 * Holds per-user preferences: language, last period, last connection time and theme. Changing the
 * language broadcasts a CultureChangedMessage, which AppState listens to in order to rebuild its
 * localised target choices.
 */
using System;
using System.Globalization;

using Victoria.DelegateApp.Portable.Infrastructure.Messages;

using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.Models.Common
{
    public class UserSettings
    {
        private string currentLanguage;
        public string CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                // Null values and repeats of the current language are ignored, so a message is
                // only sent on a real change.
                if (currentLanguage != value && value != null)
                {
                    currentLanguage = value;
                    MessagingCenter.Send<object, CultureChangedMessage>(this, string.Empty, new CultureChangedMessage(value));
                }
            }
        }

        public int LastPeriod { get; set; }
        public DateTime? LastConnectionDate { get; set; }
        public string LastTheme { get; set; }

        public UserSettings()
        {
            LastTheme = "Purple";
            // The UI culture's two-letter code is kept only for nl, fr or de; any other value, for
            // example "en", becomes "nl". Because this goes through the setter, construction
            // itself sends a CultureChangedMessage.
            string current = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            switch (current)
            {
                case "nl":
                case "fr":
                case "de":
                    CurrentLanguage = current;
                    break;
                default:
                    CurrentLanguage = "nl";
                    break;
            }
        }

    }
}
