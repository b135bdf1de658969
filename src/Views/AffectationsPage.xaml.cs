using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using System;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AffectationsPage : ContentPage
    {
        public AffectationsPage()
        {
            // DemosListing only exists after InitializeComponent, so grouping has to be added
            // after this call.
            InitializeComponent();
            DemosListing.DataSource.GroupDescriptors.Add(new Syncfusion.DataSource.GroupDescriptor()
            {
                PropertyName = "DemoDate",
                KeySelector = (object obj1) =>
                {
                    // Each item's group key is its DemoDate as month name and year, so demos from
                    // the same month and year share one group header.
                    return (obj1 as DemoInfoViewModel).DemoDate.ToString("MMMM yyyy");
                }
            });
        }
        private void pullToRefresh_Refreshing(object sender, EventArgs e)
        {
            (BindingContext as AffectationsPageViewModel).RefreshCommand.Execute(null);
            // The refresh indicator is cleared as soon as Execute returns, without waiting for any
            // asynchronous work the command starts.
            pullToRefresh.IsRefreshing = false;
        }
    }
}
