/*
 * Code-behind for the demo detail page: it builds the page from compiled XAML and asks iOS for a
 * large title.
 */
using Victoria.DelegateApp.Portable.Infrastructure.Extensions;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DemoDetailPage : ContentPage
    {
        public DemoDetailPage()
        {
            InitializeComponent();
            // The platform-specific setting applies only on iOS; other platforms ignore it.
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
        }

    }
}
