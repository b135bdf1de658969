using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Victoria.DelegateApp.Portable.Views
{
	[Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class CatalogPage : Xamarin.Forms.ContentPage
	{
		public CatalogPage ()
		{
			// Builds the page from its compiled XAML; it must run before the platform settings
			// below are applied to the page.
			this.InitializeComponent ();
			// On iOS only, status bar changes animate with a fade and the navigation bar always
			// shows the large title style.
			On<iOS>().SetPreferredStatusBarUpdateAnimation(UIStatusBarAnimation.Fade).SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
		}

		private void listView_ItemSelected (object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
		}
	}
}
