/*
 * Exposes a demo location view model and a label text as bindable properties, both two-way by
 * default, and points the XAML content's bindings at those properties rather than at the page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Victoria.DelegateApp.Portable.ViewModels.Common.Demos;

namespace Victoria.DelegateApp.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DemoLocationControl : ContentView
    {
        /// <summary>
        /// Two-way by default, so a binding that names no mode also sends values set on the control
        /// back to the source.
        /// </summary>
        public static readonly BindableProperty DemoLocationProperty = BindableProperty.Create(
            propertyName: "DemoLocation",
            returnType: typeof(DemoLocationViewModel),
            declaringType: typeof(DemoLocationControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

        public DemoLocationViewModel DemoLocation
        {
            get
            {
                // Returns null until a value is set, because the default value is null.
                return ((DemoLocationViewModel)GetValue(DemoLocationProperty));
            }
            set
            {
                SetValue(DemoLocationProperty, value);
            }
        }

        public static readonly BindableProperty LabelProperty = BindableProperty.Create(
            propertyName: "Label",
            returnType: typeof(string),
            declaringType: typeof(DemoLocationControl),
            defaultValue: "",
            defaultBindingMode: BindingMode.TwoWay);

        public string Label
        {
            // The default of "" makes an unset label read as an empty string.
            get { return GetValue(LabelProperty).ToString(); }
            set { SetValue(LabelProperty, value); }
        }

        public DemoLocationControl()
        {
            // This must run first, because it builds the Content that the next line uses.
            InitializeComponent();

            // The content binds to this control; the control itself keeps the page's binding context.
            Content.BindingContext = this;
        }
    }
}
