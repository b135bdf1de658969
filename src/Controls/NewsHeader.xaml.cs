/*
 * Code-behind for a ContentView whose layout comes from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsHeader : ContentView
    {
        public NewsHeader()
        {
            // Builds the child views declared in the XAML.
            InitializeComponent();
        }
    }
}
