/*
 * Colours a demo by status. GetStatusId pulls the id out of a view model, a DTO or a plain short
 * or int, and Convert maps 1, 2 and 3 to fixed colours and anything else to gray. The label
 * converter reuses the same extraction.
 */
using System;
using System.Globalization;
using Victoria.DelegateApp.Portable.Models.Dto;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable
{
    /// <summary>
    /// The colour of a demo's status (1 affected, 2 to be affected, 3 refused), from the demo or
    /// from its StatusId.
    /// </summary>
    public class DemoStatusToColorConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (GetStatusId(value))
            {
                case 1:
                    return Color.FromHex("4CAF50");
                case 2:
                    return Color.FromHex("FF9800");
                case 3:
                    return Color.FromHex("E53935");
                default:
                    return Color.Gray;
            }
        }

        /// <summary>
        /// Null, or a value of any other type, gives null, which Convert turns into gray and the
        /// label converter into an empty string.
        /// </summary>
        internal static short? GetStatusId(object value)
        {
            switch (value)
            {
                case DemoInfoViewModel demo:
                    return demo.StatusId;
                case DemoDto dto:
                    return dto.StatusId;
                case short statusId:
                    return statusId;
                case int statusId:
                    return (short)statusId;
                default:
                    return null;
            }
        }
    }
}
