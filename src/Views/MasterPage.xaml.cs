using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : MasterDetailPage
    {
        /// <summary>
        /// The menu is the Master; navigation sets the Detail.
        /// </summary>
        public MasterPage()
        {
            InitializeComponent();
        }
    }
}
