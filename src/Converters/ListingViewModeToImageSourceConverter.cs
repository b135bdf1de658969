using System;
using System.Globalization;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable
{
    /// <summary>
    /// The catalog's list button: highlighted while the list mode is on.
    /// </summary>
    public class ListingViewModeToImageSourceConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isOn = value is CatalogViewMode mode && mode == CatalogViewMode.Listing;
            return ImageSource.FromFile(isOn ? "icon_viewmode_listing_on.png" : "icon_viewmode_listing_off.png");
        }
    }
}
