/*
 * Code-behind for a content page whose XAML is compiled at build time and loaded when constructed.
 */
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartupPage : ContentPage
    {
        public StartupPage()
        {
            // Builds the controls declared in the XAML; named elements are null before this call.
            InitializeComponent();
        }
    }
}
