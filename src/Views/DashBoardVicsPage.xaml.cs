using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.Views
{
    public partial class DashboardVicsPage : ContentView
    {
        /// <summary>
        /// This view's code-behind does nothing beyond loading its XAML layout.
        /// </summary>
        public DashboardVicsPage()
        {
            InitializeComponent();
        }
    }
}
