/*
 * Gives true only for null; converting back throws NotSupportedException from the base class.
 */
using System;
using System.Globalization;

namespace Victoria.DelegateApp.Portable
{
    public class TrueIfNullConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }
    }
}
