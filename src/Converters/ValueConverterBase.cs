using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable
{
    /// <summary>
    /// A converter that XAML can name directly as a markup extension: {local:NotBooleanConverter}.
    /// Converting back is not supported unless a converter says otherwise.
    /// </summary>
    public abstract class ValueConverterBase : IValueConverter, IMarkupExtension<IValueConverter>
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public IValueConverter ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
