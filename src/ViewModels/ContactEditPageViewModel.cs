/*
 * Edit screen for a contact received under the "Contact" navigation key. Its save command is
 * enabled only while connected, and when run it only navigates back.
 */
using Prism.Commands;
using Prism.Navigation;
using Syncfusion.ListView.XForms;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Interfaces;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{

    public class ContactEditPageViewModel : ViewModelBase
    {
        private ContactInfoViewModel contact;

        #region Bindable properties

        private ICommand saveCommand;

        public ContactInfoViewModel Contact
        {
            get { return contact; }

            set { SetProperty(ref contact, value); }
        }

        public ICommand SaveCommand
        {
            get { return saveCommand; }
            set { SetProperty(ref saveCommand, value); }
        }

        #endregion


        public ContactEditPageViewModel(INavigationService navigationService, ILocalisationManager locManager) : base(navigationService, locManager)
        {
            // CanExecute reads IsConnected whenever the command is queried; the command parameter
            // is ignored by both delegates.
            SaveCommand = new Command(async (obj) => await OnSaveCommand(), (obj) => IsConnected);
        }
        private async Task OnSaveCommand()
        {
            await _navigationService.GoBackAsync();
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            Contact = parameters.GetValue<ContactInfoViewModel>("Contact");
        }
    }
}
