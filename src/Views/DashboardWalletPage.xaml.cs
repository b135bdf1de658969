/*
 * Code-behind for a dashboard wallet view: a tapped image briefly grows and shrinks back, and
 * pull-to-refresh runs the bound view model's refresh command.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfPullToRefresh.XForms;
using Victoria.DelegateApp.Portable.ViewModels;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardWalletPage : ContentView
    {
        public DashboardWalletPage()
        {
            InitializeComponent();
        }

        async void DoAnimaton_OnTapped(System.Object sender, System.EventArgs e)
        {
            Image area = (Image)sender;
            await area.ScaleTo(1.4, 100, Easing.CubicOut);
            // This scale-down is not awaited, so the handler returns while the image eases back to
            // normal size over 50 ms.
            area.ScaleTo(1, 50, Easing.CubicIn);
        }

        async void pullToRefresh_Refreshing(object sender, EventArgs e)
        {
            (this.BindingContext as DashboardViewModel).RefreshCommand.Execute(null);
            pullToRefresh.IsRefreshing = false;
        }
    }
}
