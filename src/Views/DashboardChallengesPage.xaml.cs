/*
 * Code-behind for a dashboard view that loads its XAML layout and passes pull-to-refresh gestures
 * to the bound view model's refresh command.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfPullToRefresh.XForms;
using Victoria.DelegateApp.Portable.ViewModels;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardChallengesPage : ContentView
    {
        public DashboardChallengesPage()
        {
            InitializeComponent();
        }


        void pullToRefresh_Refreshing(object sender, EventArgs e)
        {
            (this.BindingContext as DashboardViewModel).RefreshCommand.Execute(null);
            // The spinner is cleared as soon as Execute returns, and BindingContext must be a
            // DashboardViewModel or the call throws.
            pullToRefresh.IsRefreshing = false;
        }
    }
}
