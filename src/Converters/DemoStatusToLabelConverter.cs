/*
 * Looks up the status text through the localisation manager, taken from Prism's container on each
 * call.
 */
using System;
using System.Globalization;
using Prism;
using Victoria.DelegateApp.Portable.Interfaces;

namespace Victoria.DelegateApp.Portable
{
    /// <summary>
    /// The localised name of a demo's status (resource key DemoStatus_{StatusId}).
    /// </summary>
    public class DemoStatusToLabelConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var statusId = DemoStatusToColorConverter.GetStatusId(value);
            if (statusId == null)
            {
                return string.Empty;
            }

            var loc = PrismApplicationBase.Current.Container.Resolve(typeof(ILocalisationManager)) as ILocalisationManager;
            var key = $"DemoStatus_{statusId}";
            // Falls back to the key itself, for example DemoStatus_2, when no manager is resolved
            // or it returns null for the key.
            return loc?[key] ?? key;
        }
    }
}
