using System;
using System.Globalization;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable
{
    /// <summary>
    /// The background of an affectation slot: highlighted when it is the demo being affected.
    /// </summary>
    public class AffectationToColorConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isSame && isSame ? Color.FromHex("FFE0B2") : Color.White;
        }
    }
}
