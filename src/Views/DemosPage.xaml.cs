/*
 * Code-behind for a page that groups its demo list by calendar month and lets pull-to-refresh run
 * the view model's refresh command.
 */
using System;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DemosPage : ContentPage
    {
        public DemosPage()
        {
            InitializeComponent();

            // DemosListing exists only after InitializeComponent, so grouping must be added here,
            // not earlier.
            DemosListing.DataSource.GroupDescriptors.Add(new Syncfusion.DataSource.GroupDescriptor()
            {
                PropertyName = "DemoDate",
                KeySelector = (obj1) =>
                {
                    var item = (obj1 as DemoInfoViewModel);
                    // "MMMM yyyy" gives every demo in the same calendar month one shared group
                    // key.
                    return item.DemoDate.ToString("MMMM yyyy");
                }
            });
        }
        
        void pullToRefresh_Refreshing(object sender, EventArgs e)
        {
            (BindingContext as DemosPageViewModel).RefreshCommand.Execute(null);
            // The refresh indicator is cleared as soon as Execute returns.
            pullToRefresh.IsRefreshing = false;
        }
    }
}
