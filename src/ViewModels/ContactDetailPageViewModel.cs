/*
 * Shows one contact and offers e-mail, phone and map actions through Xamarin.Essentials. The
 * contact comes from the "Contact" navigation parameter, and its e-mail drives CanSendEmail. The
 * email and call commands pass their string parameter to handlers that check it again. The map
 * command geocodes an address built from a PersonBaseDto or ContactInfoViewModel and opens the
 * first match in driving mode. Exceptions from these actions are caught and not shown to the user.
 */
using Prism.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Victoria.DelegateApp.Portable.Interfaces;
using Xamarin.Forms;
using Xamarin.Essentials;
using Victoria.DelegateApp.Portable.Models.Dto;
using Syncfusion.ListView.XForms;
using System.Collections.Generic;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class ContactDetailPageViewModel : ViewModelBase
    {
        private ContactInfoViewModel contact;

        #region Bindable properties

        private ICommand mapCommand;
        private ICommand emailCommand;
        private ICommand callCommand;
        private ICommand locationCommand;

        public ContactInfoViewModel Contact
        {
            get { return contact; }
            // CanSendEmail is derived from the contact's e-mail, so it is announced whenever the
            // contact is replaced.
            set { SetProperty(ref contact, value); RaisePropertyChanged(nameof(CanSendEmail)); }
        }

        public ICommand MapCommand
        {
            get { return mapCommand; }
            set { SetProperty(ref mapCommand, value); }
        }

        public ICommand EmailCommand
        {
            get { return emailCommand; }
            set { SetProperty(ref emailCommand, value); }
        }
        public ICommand CallCommand
        {
            get { return callCommand; }
            set { SetProperty(ref callCommand, value); }
        }

        public ICommand LocationCommand
        {
            get { return locationCommand; }
            set { SetProperty(ref locationCommand, value); }
        }

        public bool CanSendEmail => !string.IsNullOrWhiteSpace(Contact?.Email);

        #endregion

        public ContactDetailPageViewModel(INavigationService navigationService, ILocalisationManager locManager) : base (navigationService, locManager)
        {
            MapCommand = new Command<object>(async (obj) => await OnMapCommand(obj));
            // CanExecute rejects empty or whitespace parameters. The handlers check again because
            // they are public and can be called directly.
            EmailCommand = new Command<string>(async (email) => await OnEmailCommand(email), (email) => !string.IsNullOrWhiteSpace(email));
            CallCommand = new Command<string>(async (number) => await OnCallCommand(number), (number) => !string.IsNullOrWhiteSpace(number));
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            Contact = parameters.GetValue<ContactInfoViewModel>("Contact");
        }

        public async Task OnEmailCommand(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return;

            try
            {
                // Only the recipient is filled in; subject and body stay empty.
                var message = new EmailMessage
                {
                    To = new List<string> { email },
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
            }
            catch (Exception)
            {
            }
        }

        public async Task OnCallCommand(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                return;
            try
            {
                // PhoneDialer.Open is synchronous, so this method completes without awaiting
                // anything.
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }

        /// <summary>
        /// The address is the street, then the zip code if present, otherwise the city. Street "S",
        /// ZipCode "Z" and City "C" give "S Z"; with no zip code they give "S C". A null street
        /// with no zip code or city gives an empty string.
        /// </summary>
        public async Task OnMapCommand(object obj)
        {
            var addressFound = "";
            var fullName = "";

            try
            {
                if (obj is PersonBaseDto)
                {
                    var dto = obj as PersonBaseDto;
                    addressFound = dto.Street ?? "";
                    if (!string.IsNullOrEmpty(dto.ZipCode))
                    {
                        addressFound += " " + dto.ZipCode;
                    }
                    if (string.IsNullOrEmpty(dto.ZipCode) && !string.IsNullOrEmpty(dto.City))
                    {
                        addressFound += " " + dto.City;
                    }
                    fullName = $"{dto.FirstName} {dto.LastName}";
                }
                // The two type checks are independent, so an object matching both would end with
                // the ContactInfoViewModel values. Any other object leaves address and name empty,
                // and geocoding is still called with the empty text.
                if (obj is ContactInfoViewModel)
                {
                    var vm = obj as ContactInfoViewModel;
                    addressFound = vm.Street ?? "";
                    if (!string.IsNullOrEmpty(vm.ZipCode))
                    {
                        addressFound += " " + vm.ZipCode;
                    }
                    if (string.IsNullOrEmpty(vm.ZipCode) && !string.IsNullOrEmpty(vm.City))
                    {
                        addressFound += " " + vm.City;
                    }
                    fullName = vm.DisplayName;
                }

                var locations = await Geocoding.GetLocationsAsync(addressFound);
                // Only the first geocoding result is used. With no result, no map is opened and
                // nothing is reported.
                var location = locations?.FirstOrDefault();
                if (location != null)
                {
                    var options = new MapLaunchOptions { Name = fullName, NavigationMode = Xamarin.Essentials.NavigationMode.Driving };

                    await Map.OpenAsync(location, options);
                }
            }
            catch (Exception)
            {
                // No map application available to open or placemark can not be located
            }
        }

    }
}
