/*
 * Only builds the page from its XAML, which XamlCompilation compiles at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsMediasPage : ContentPage
    {
        public NewsMediasPage()
        {
            InitializeComponent();
        }
    }
}
