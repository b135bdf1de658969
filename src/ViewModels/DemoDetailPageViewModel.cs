/*
 * Shows one demo received on navigation. LocationCommand asks IDemosServices for the previous or
 * next demo location and stores the result on that demo object. The command needs a connection,
 * and connectivity messages re-query its CanExecute.
 */
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.ViewModels.Common.Demos;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    /// <summary>
    /// One demo, given as the "Demo" navigation parameter; asks the server for the delegate's
    /// previous or next demo location on demand.
    /// </summary>
    public class DemoDetailPageViewModel : ViewModelBase
    {
        private readonly IDemosServices _demosServices;
        private readonly IPageDialogService _dialogService;

        private DemoInfoViewModel demo;
        private ICommand locationCommand;

        public DemoInfoViewModel Demo { get => demo; set => SetProperty(ref demo, value); }

        /// <summary>
        /// Parameter "Previous" or "Next".
        /// </summary>
        public ICommand LocationCommand { get => locationCommand; set => SetProperty(ref locationCommand, value); }

        public DemoDetailPageViewModel(
            INavigationService navigationService,
            IAppState appState,
            IDemosServices demosServices,
            ILocalisationManager locManager,
            IPageDialogService dialogService)
            : base(navigationService, locManager)
        {
            _demosServices = demosServices;
            _dialogService = dialogService;
            IsConnected = appState.IsConnected;

            LocationCommand = new Command<string>(async (which) => await OnLocationCommand(which), (which) => IsConnected);
        }

        protected override void OnConnectivityChangedMessage(object obj, ConnectivityChangedMessage mess)
        {
            base.OnConnectivityChangedMessage(obj, mess);
            (LocationCommand as Command<string>)?.ChangeCanExecute();
        }

        private async Task OnLocationCommand(string which)
        {
            // IsBusy blocks a second tap while a request runs. Without a Demo there is no Id to
            // ask about.
            if (Demo == null || IsBusy || !IsConnected)
            {
                return;
            }

            IsBusy = true;
            // Only the exact string "Previous" selects the previous location; any other parameter,
            // null included, asks for the next one.
            var isPrevious = which == "Previous";
            var location = isPrevious
                ? await _demosServices.GetPreviousDemoLocationAsync(Demo.Id)
                : await _demosServices.GetNextDemoLocationAsync(Demo.Id);
            IsBusy = false;

            // The alert is only shown, not returned from, so an empty location is still stored
            // below.
            if (location == null)
            {
                await _dialogService.DisplayAlertAsync(Loc["Message_Alert"], Loc[isPrevious ? "Message_NoPreviousDemo" : "Message_NoNextDemo"], Loc["Global_Ok"]);
            }

            // Without a location from the server this is the empty one (Id 0): its button hides.
            if (isPrevious)
            {
                // The location is set on the shared DemoInfoViewModel, whose setter raises the
                // change for the page's bindings.
                Demo.PreviousLocationDto = new DemoLocationViewModel(location);
            }
            else
            {
                Demo.NextLocationDto = new DemoLocationViewModel(location);
            }
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Demo"))
            {
                // The instance passed in is kept, not copied, so locations stored on it are seen
                // by whoever else holds it.
                Demo = parameters.GetValue<DemoInfoViewModel>("Demo");
            }
        }
    }
}
