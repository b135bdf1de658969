using System;
using System.Globalization;

namespace Victoria.DelegateApp.Portable
{
    /// <summary>
    /// true for false and false for true; a missing value counts as false.
    /// </summary>
    public class NotBooleanConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
