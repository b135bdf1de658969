using Victoria.DelegateApp.Portable.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AffectationDetailPage : ContentPage
    {
        public AffectationDetailPage()
        {
            InitializeComponent();
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
        }
    }
}
