/*
 * Code-behind for a theme dictionary whose markup defines no keys, so it adds no resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourcesEmpty : ResourceDictionary
    {
        public ResourcesEmpty()
        {
            InitializeComponent();
        }
    }
}
