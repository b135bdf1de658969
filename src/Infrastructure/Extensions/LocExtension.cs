using System;
using Prism;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Victoria.DelegateApp.Portable.Interfaces;

namespace Victoria.DelegateApp.Portable.Infrastructure.Extensions
{
    /// <summary>
    /// {ext:Loc Text=Key} or {ext:Loc Key}: the string for Key, kept up to date when the culture
    /// changes (the XAML gets a one-way binding to the localisation manager's resources).
    /// Called from code with no service provider, it gives the string itself.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class LocExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }

        static LocalizedResources Source =>
            (PrismApplicationBase.Current?.Container.Resolve(typeof(ILocalisationManager)) as ILocalisationManager)?.Loc;

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            var resources = Source;
            if (resources == null)
            {
                return new Binding(".", BindingMode.OneTime, source: Text);
            }

            return new Binding($"[{Text}]", BindingMode.OneWay, source: resources) { TargetNullValue = Text };
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                return Source?[Text] ?? Text;
            }

            return ProvideValue(serviceProvider);
        }
    }
}
