/*
 * Code-behind for a dashboard view with a timeline list that loads its XAML layout and handles
 * item taps.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfPullToRefresh.XForms;
using Victoria.DelegateApp.Portable.ViewModels;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardStepsPage : ContentView
    {
        public DashboardStepsPage()
        {
            InitializeComponent();
        }

        void timelineListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection stops the tapped row from staying highlighted, so the same
            // item can be tapped again.
            timelineListView.SelectedItem = null;
        }
    }
}
