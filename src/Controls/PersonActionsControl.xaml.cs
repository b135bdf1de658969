/*
 * Backs a view that offers call, email and map actions for the person set in Contact. The
 * constructor builds three commands that pass their parameter to the matching handler, then makes
 * the control its own binding context, so the XAML binds straight to these commands and
 * properties. Each handler checks its input, calls a Xamarin.Essentials feature, and catches every
 * exception, so a missing dialer, mail app or map app leaves nothing visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonActionsControl : ContentView
    {
        /// <summary>
        /// Bound two-way so a parent page can set or receive the person; the default is null.
        /// </summary>
        public static readonly BindableProperty ContactProperty = BindableProperty.Create("Contact", typeof(IPersonBaseInfoViewModel), typeof(PersonActionsControl), null, BindingMode.TwoWay);

        public ICommand EmailCommand { get; set; }

        public ICommand MapCommand { get; set; }

        public ICommand CallCommand { get; set; }

        public IPersonBaseInfoViewModel Contact
        {
            get => (IPersonBaseInfoViewModel)GetValue(ContactProperty);
            set => SetValue(ContactProperty, value);
        }

        /// <summary>
        /// Both flags come from type checks on Contact, so a view model of neither type makes both
        /// false.
        /// </summary>
        public bool IsContact => Contact is ContactInfoViewModel;

        public bool IsDelegate => Contact is DelegateInfoViewModel;

        /// <summary>
        /// True only for a contact view model whose Birthday holds a value.
        /// </summary>
        public bool MustShowBirthday => Contact is ContactInfoViewModel contact && contact.Birthday.HasValue;

        public PersonActionsControl()
        {
            InitializeComponent();

            // The can-execute check disables the email and call actions for a null or blank
            // parameter; the handlers repeat the check when called directly.
            EmailCommand = new Command<string>(async (email) => await OnEmailCommand(email), (email) => !string.IsNullOrWhiteSpace(email));
            // There is no can-execute here; OnMapCommand returns early on a null person.
            MapCommand = new Command<IPersonBaseInfoViewModel>(async (obj) => await OnMapCommand(obj));
            CallCommand = new Command<string>(async (number) => await OnCallCommand(number), (number) => !string.IsNullOrWhiteSpace(number));

            // The commands are assigned before this line so the bindings find them at setup; they
            // are plain properties, and a later assignment would not reach the view.
            BindingContext = this;
        }

        public async Task OnCallCommand(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) return;

            try
            {
                // Hands the number to the platform dialer; an unsupported device or any other
                // error is caught and ignored below.
                Xamarin.Essentials.PhoneDialer.Open(number);
            }
            catch (ArgumentNullException anEx)
            {
                // Number was null or white space
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException fbsEx)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception ex)
            {
                // Other error has occurred.
            }
        }

        public async Task OnMapCommand(IPersonBaseInfoViewModel obj)
        {
            string address = "";
            string fullName = "";

            if (obj == null) return;

            try
            {
                // The address is the street plus the ZIP code, or the street plus the city only
                // when there is no ZIP code. For example, "Main St 5", "1000" and "Town" give
                // "Main St 5 1000", and with no ZIP code give "Main St 5 Town".
                address = obj.Street ?? "";

                if (!string.IsNullOrEmpty(obj.ZipCode))
                {
                    address += " " + obj.ZipCode;
                }

                if (string.IsNullOrEmpty(obj.ZipCode) && !string.IsNullOrEmpty(obj.City))
                {
                    address += " " + obj.City;
                }

                fullName = obj.DisplayName;

                // Only the first geocoded match is used; with no match the method ends without
                // opening a map.
                Xamarin.Essentials.Location[] locations = (await Xamarin.Essentials.Geocoding.GetLocationsAsync(address))?.ToArray();
                Xamarin.Essentials.Location location = locations?.FirstOrDefault();

                if (location != null)
                {
                    // The map is labelled with the person's display name and opens in driving
                    // navigation mode.
                    var options = new Xamarin.Essentials.MapLaunchOptions { Name = fullName, NavigationMode = Xamarin.Essentials.NavigationMode.Driving };
                    await Xamarin.Essentials.Map.OpenAsync(location, options);
                }
            }
            catch (Exception ex)
            {
                // No map application available to open
            }
        }

        public async Task OnEmailCommand(string email)
        {
            if (string.IsNullOrWhiteSpace(email)) return;

            try
            {
                // Opens the device mail composer with this one address as the recipient.
                await Xamarin.Essentials.Email.ComposeAsync(new Xamarin.Essentials.EmailMessage
                {
                    To = new List<string> { email },
                });
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
            }
            catch (Exception ex)
            {
                // Some other exception occurred
            }
        }
    }
}
