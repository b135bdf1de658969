/*
 * Code-behind for a news page: pull-to-refresh runs the bound NewsViewModel's RefreshCommand, list
 * selection is cleared at once so a row can be tapped again, and a tapped layout gets a brief
 * scale pulse.
 */
using System;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsPage : ContentPage
    {
        public NewsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Needs a NewsViewModel BindingContext, or the cast yields null.
        /// </summary>
        void pullToRefresh_Refreshing(System.Object sender, System.EventArgs e)
        {
            (BindingContext as NewsViewModel).RefreshCommand.Execute(true);
            pullToRefresh.IsRefreshing = false;
        }

        void listView_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        async void DoAnimaton_OnTapped(object sender, EventArgs e)
        {
            var area = (StackLayout)sender;
            // Grows to 1.4 times over 100 ms, then shrinks back to 1 over 50 ms without awaiting
            // the shrink.
            await area.ScaleTo(1.4, 100, Easing.CubicOut);
            area.ScaleTo(1, 50, Easing.CubicIn);
        }
    }
}
