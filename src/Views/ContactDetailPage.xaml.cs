/*
 * Code-behind for a Xamarin.Forms page whose constructor loads the compiled XAML layout, then
 * requests iOS large-title navigation.
 */
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactDetailPage : ContentPage
    {
        public ContactDetailPage()
        {
            InitializeComponent();
            // An iOS platform-specific setting; other platforms do not use it.
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
        }
    }
}
