namespace Victoria.DelegateApp.Portable.Views
{
	[Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class CatalogPage : Xamarin.Forms.ContentPage
	{
		public CatalogPage ()
		{
			this.InitializeComponent ();
			global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetLargeTitleDisplay (global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetPreferredStatusBarUpdateAnimation (this.On<global::Xamarin.Forms.PlatformConfiguration.iOS> (), global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.UIStatusBarAnimation.Fade), global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.LargeTitleDisplayMode.Always);
		}

		private void listView_ItemSelected (object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
		}
	}
}
