using System;
using System.Globalization;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable
{
    /// <summary>
    /// The catalog's grid button: highlighted while the one-by-one mode is on.
    /// </summary>
    public class OneByOneViewModeToImageSourceConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isOn = value is CatalogViewMode mode && mode == CatalogViewMode.OneByOne;
            return ImageSource.FromFile(isOn ? "icon_viewmode_onebyone_on.png" : "icon_viewmode_onebyone_off.png");
        }
    }
}
