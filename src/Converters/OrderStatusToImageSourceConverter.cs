/*
 * Gives no image for null or for an id at or below zero, and otherwise the file
 * picto_order_{id}.png.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable
{
    /// <summary>
    /// The picture of an order's status: picto_order_{OrderStatusId}.png; none for no status.
    /// </summary>
    public class OrderStatusToImageSourceConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Numbers and numeric strings are accepted and read with the invariant culture, so "3"
            // gives picto_order_3.png.
            var statusId = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return statusId <= 0 ? null : ImageSource.FromFile($"picto_order_{statusId}.png");
        }
    }
}
