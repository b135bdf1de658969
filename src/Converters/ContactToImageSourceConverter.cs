using System;
using System.Globalization;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable
{
    /// <summary>
    /// The picture of a contact's type: picto_contact_{TypeId}.png, the generic contacts picture
    /// when the type is unknown.
    /// </summary>
    public class ContactToImageSourceConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var typeId = value == null ? 0 : System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return ImageSource.FromFile(typeId <= 0 ? "picto_contacts.png" : $"picto_contact_{typeId}.png");
        }
    }
}
