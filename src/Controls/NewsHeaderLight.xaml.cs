/*
 * Code-behind for a second ContentView, also laid out entirely by its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsHeaderLight : ContentView
    {
        public NewsHeaderLight()
        {
            // Without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
