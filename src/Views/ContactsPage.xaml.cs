/*
 * Lists contacts grouped by the uppercased first letter of their last name, and lets a pull-down
 * gesture run the bound view model's refresh command.
 */
using System;
using Syncfusion.DataSource;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactsPage : ContentPage
	{
		public ContactsPage ()
		{
			InitializeComponent ();
            ContactListing.DataSource.GroupDescriptors.Add(new GroupDescriptor()
            {
                PropertyName = "LastName",
                KeySelector = (object obj1) =>
                {
                    var item = (obj1 as ContactInfoViewModel);
					if (string.IsNullOrWhiteSpace(item.LastName))
					{
						return "?";
					}
					else
					{
                        // For example, a last name of "smith" gives the group key "S", while blank
                        // or whitespace-only names fall into the "?" group instead.
                        return item.LastName[0].ToString().ToUpper();
					}
                }
            });
		}

        void pullToRefresh_Refreshing(object sender, System.EventArgs e)
        {
            (BindingContext as ContactsPageViewModel).RefreshCommand.Execute(null);
            // Clears the spinner once the command's Execute call returns.
            pullToRefresh.IsRefreshing = false;
        }

	}
}
