using System;
using System.Globalization;

namespace Victoria.DelegateApp.Portable
{
    /// <summary>
    /// true when the value is there and, for a text, not empty or blank.
    /// </summary>
    public class TrueIfNotNullOrEmptyConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text)
            {
                return !string.IsNullOrWhiteSpace(text);
            }
            return value != null;
        }
    }
}
