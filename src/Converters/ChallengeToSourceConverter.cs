using System;
using System.Globalization;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable
{
    /// <summary>
    /// The badge of a challenge: picto_challenge_{ChallengeId}.png; none without a challenge.
    /// </summary>
    public class ChallengeToSourceConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var challengeId = value == null ? 0 : System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return challengeId <= 0 ? null : ImageSource.FromFile($"picto_challenge_{challengeId}.png");
        }
    }
}
