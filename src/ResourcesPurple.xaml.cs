/*
 * Code-behind that loads the purple theme's fonts and colours from the paired XAML into this
 * dictionary.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourcesPurple : ResourceDictionary
    {
        public ResourcesPurple()
        {
            InitializeComponent();
        }
    }
}
