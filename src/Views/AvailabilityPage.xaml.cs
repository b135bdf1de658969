/*
 * Configures the availability calendar to follow the current culture and start at today, and
 * handles pull-to-refresh by running the bound view model's refresh command.
 */
using Victoria.DelegateApp.Portable.Infrastructure;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AvailabilityPage : ContentPage
    {
        public AvailabilityPage()
        {
            InitializeComponent();

            calendar.Locale = System.Globalization.CultureInfo.CurrentCulture;
            // Today is midnight of the current date, so today remains selectable.
            calendar.MinDate = System.DateTime.Today;
        }

        async void pullToRefresh_Refreshing(System.Object sender, System.EventArgs e)
        {
            (BindingContext as AvailabilityPageViewModel).RefreshCommand.Execute(null);
            // Execute is not awaited, so the spinner is cleared as soon as the command call
            // returns.
            pullToRefresh.IsRefreshing = false;
        }
    }
}
