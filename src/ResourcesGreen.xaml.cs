/*
 * Code-behind that loads the green theme's fonts and colours from the paired XAML into this
 * dictionary.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourcesGreen : ResourceDictionary
    {
        public ResourcesGreen()
        {
            InitializeComponent();
        }
    }
}
