using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Resources
    {
        public Resources()
        {
            // Builds the content declared in the paired XAML file; without this call the instance
            // stays empty.
            InitializeComponent();
        }
    }
}
