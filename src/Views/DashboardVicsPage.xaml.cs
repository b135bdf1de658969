/*
 * Code-behind for a dashboard view that only loads its XAML layout in the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardVicsPage : ContentView
    {
        public DashboardVicsPage()
        {
            InitializeComponent();
        }
    }
}
