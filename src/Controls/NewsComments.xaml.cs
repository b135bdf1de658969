/*
 * Code-behind for a Xamarin.Forms content view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsComments : ContentView
    {
        public NewsComments()
        {
            // Builds the XAML-declared children; named elements are null before this call.
            InitializeComponent();
        }
    }
}
