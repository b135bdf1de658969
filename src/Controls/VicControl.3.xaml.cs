using System.Reactive.Linq;
using Victoria.DelegateApp.Portable.Constants.Application;
using Victoria.DelegateApp.Portable.Constants.Colors;
using Victoria.DelegateApp.Portable.Constants.ImagesSources;
using Victoria.DelegateApp.Portable.Extensions;
using Victoria.DelegateApp.Portable.Helpers;
using Victoria.DelegateApp.Portable.Models.User;
using Victoria.DelegateApp.Portable.Services.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Controls
{
    public partial class VicControl : ContentView
    {
        #region - Constructors -
        static VicControl()
        {
            MainColorProperty =
                BindableProperty.Create("MainColor", typeof(Color), typeof(VicControl), Color.Default, BindingMode.OneWay, propertyChanged: MainColorPropertyChanged);
            SubColorProperty =
                BindableProperty.Create("SubColor", typeof(Color), typeof(VicControl), Color.Default, BindingMode.OneWay, propertyChanged: SubColorPropertyChanged);
        }

        public VicControl()
		{
			InitializeComponent();
		}
		#endregion
    }
}
