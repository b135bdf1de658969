/*
 * Code-behind for a XAML-defined page: the constructor builds the compiled layout, then sets the
 * iOS navigation bar to always show this page's title in large style.
 */
using FFImageLoading.Forms;
using Syncfusion.ListView.XForms;
using Victoria.DelegateApp.Portable.Infrastructure.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using static Victoria.DelegateApp.Portable.Infrastructure.PinchToZoomContainer;

namespace Victoria.DelegateApp.Portable.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleDetailPage : ContentPage {
        public ArticleDetailPage() {
            InitializeComponent();
            // This is an iOS platform-specific setting, so other platforms ignore it.
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
        }
    }
}
