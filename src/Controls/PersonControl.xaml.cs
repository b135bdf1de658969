/*
 * Xamarin.Forms control that takes a person view model through a two-way bindable property and
 * derives display flags from that model's runtime type.
 */
using Victoria.DelegateApp.Portable.ViewModels;
using Victoria.DelegateApp.Portable.Interfaces;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Controls
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class PersonControl
    {
        public PersonControl()
        {
            // Making the control its own binding context lets its XAML bind directly to Contact
            // and the flags below.
            BindingContext = this;
            InitializeComponent();
        }

        public static readonly BindableProperty ContactProperty =
           BindableProperty.Create(propertyName: nameof(Contact), returnType: typeof(IPersonBaseInfoViewModel), declaringType: typeof(PersonControl), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        public IPersonBaseInfoViewModel Contact
        {
            get => (IPersonBaseInfoViewModel)GetValue(ContactProperty);
            set => SetValue(ContactProperty, value);
        }
        

        public bool IsContact => Contact is ContactInfoViewModel;
        
        public bool IsDelegate => Contact is DelegateInfoViewModel;

        /// <summary>
        /// False when Contact is null, is another type, or has no Birthday value.
        /// </summary>
        public bool MustShowBirthday => ((Contact as ContactInfoViewModel)?.Birthday).HasValue;
    }
}
