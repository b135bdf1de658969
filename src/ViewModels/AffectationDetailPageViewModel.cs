/*
 * Backs a page that shows one demo and the kits it can be assigned to, and lets the user assign
 * the demo to a kit, undo an assignment or refuse the demo. Navigation supplies the demo under the
 * "Demo" key in OnNavigatingTo, which then runs RefreshCommand to load the kits from
 * IDemosServices. Each action command first asks for a yes/no confirmation and then sends a status
 * update through UpdateDemoStatusAsync. It copies the returned DTO into Demo and raises changes
 * for Demo and CanAffect so bindings re-read them. Every command is enabled and acts only while
 * IsConnected, which is copied from IAppState once at construction.
 */
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Dto;
using Victoria.DelegateApp.Portable.ViewModels.Common.Demos;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class AffectationDetailPageViewModel : ViewModelBase
    {
        private readonly IDemosServices _demosServices;
        private readonly IAppState _appState;
        private readonly IPageDialogService _dialogService;

        private DemoInfoViewModel demo;
        private ObservableCollection<AffectationKitViewModel> kits;
        private ICommand affectationCommand;
        private ICommand unaffectationCommand;
        private ICommand refuseCommand;
        private ICommand refreshCommand;

        public DemoInfoViewModel Demo
        {
            get { return demo; }
            set
            {
                SetProperty(ref demo, value);
            }
        }
        public ObservableCollection<AffectationKitViewModel> Kits
        {
            get { return kits; }
            set
            {
                SetProperty(ref kits, value);
            }
        }

        public ICommand AffectationCommand
        {
            get { return affectationCommand; }
            set
            {
                SetProperty(ref affectationCommand, value);
            }
        }

        public ICommand UnaffectationCommand
        {
            get { return unaffectationCommand; }
            set
            {
                SetProperty(ref unaffectationCommand, value);
            }
        }

        public ICommand RefuseCommand
        {
            get { return refuseCommand; }
            set
            {
                SetProperty(ref refuseCommand, value);
            }
        }

        public ICommand RefreshCommand
        {
            get { return refreshCommand; }
            set
            {
                SetProperty(ref refreshCommand, value);
            }
        }

        /// <summary>
        /// True when connected and the demo's StatusId is 2. This is the same value the unassign
        /// action writes, so after the shown demo is unassigned the assign action becomes available
        /// again. A null Demo gives false.
        /// </summary>
        public bool CanAffect => IsConnected && Demo?.StatusId == 2;

        public AffectationDetailPageViewModel(IDemosServices demosServices, 
            IAppState appState, 
            IPageDialogService dialogService, 
            INavigationService navigationService, 
            ILocalisationManager locManager) 
            : base(navigationService, locManager)
        {
            _demosServices = demosServices;
            _appState = appState;
            _dialogService = dialogService;

            // This is a snapshot: later changes to appState.IsConnected are not picked up, and
            // every can-execute check reads this copied value.
            IsConnected = appState.IsConnected;

            // The command wrappers discard the returned task, so each handler runs
            // fire-and-forget. The can-execute predicates ignore their arguments.
            RefreshCommand = new Command(async () => await OnRefreshCommand(), () => IsConnected);
            AffectationCommand = new Command<string>(async (kit) => await OnAffectationCommand(kit), (kit) => IsConnected);
            UnaffectationCommand = new Command<AffectationDemoViewModel>(async (affectation) => await OnUnaffectationCommand(affectation), (affectation) => IsConnected);
            RefuseCommand = new Command(async () => await OnRefuseCommand(), () => IsConnected);
        }

        /// <summary>
        /// Does nothing while a load is already running or before navigation has supplied a Demo,
        /// so repeated triggers do not overlap. Kits is replaced with a new collection built from
        /// the response, and each kit view model gets the demo Id. A null response or null kit list
        /// yields an empty collection rather than null.
        /// </summary>
        private async Task OnRefreshCommand()
        {
            if (!IsBusy && Demo != null)
            {
                if (IsConnected)
                {
                    IsBusy = true;

                    AffectationsResponse affectationsResponse = await _demosServices.GetAffectationsForDemoAsync(Demo.Id);
                    Kits = new ObservableCollection<AffectationKitViewModel>(affectationsResponse?.Kits?.Select(s => new AffectationKitViewModel(s, Demo.Id)) ?? Enumerable.Empty<AffectationKitViewModel>());

                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Unassigns the given assignment by setting its demo to status 2. The assignment may
        /// belong to a demo other than the page's, so Demo is refreshed only when the returned Id
        /// matches, while the assignment is cleared in either case. A null service result leaves
        /// everything unchanged, and cancelling the dialog sends nothing.
        /// </summary>
        private async Task OnUnaffectationCommand(AffectationDemoViewModel affectation)
        {
            if (!IsConnected)
            {
                return;
            }

            if (await _dialogService.DisplayAlertAsync(Loc["Message_Alert"], Loc["Message_DemoUnaffectConfirmation"], Loc["Global_Yes"], Loc["Global_No"]))
            {
                var updatedDemo = await _demosServices.UpdateDemoStatusAsync(affectation.Id, 2, null);
                if (updatedDemo != null)
                {
                    if (updatedDemo.Id == Demo.Id)
                    {
                        Demo.UpdateWithDto(updatedDemo);
                        RaisePropertyChanged("Demo");
                        RaisePropertyChanged("CanAffect");                        
                    }

                    affectation.Clear();
                }
            }
        }

        /// <summary>
        /// Sets the page's demo to status 3 after confirmation. On a null result Demo is left as it
        /// was.
        /// </summary>
        private async Task OnRefuseCommand()
        {
            if (!IsConnected)
            {
                return;
            }

            if (await _dialogService.DisplayAlertAsync(Loc["Message_Alert"], Loc["Message_DemoRefusalConfirmation"], Loc["Global_Yes"], Loc["Global_No"]))
            {
                var updatedDemo = await _demosServices.UpdateDemoStatusAsync(Demo.Id, 3, null);
                if (updatedDemo != null)
                {
                    Demo.UpdateWithDto(updatedDemo);
                    RaisePropertyChanged("Demo");
                    RaisePropertyChanged("CanAffect");
                }
            }
        }

        /// <summary>
        /// Assigns the page's demo to the named kit with status 1, and the kit name also fills the
        /// confirmation message's placeholder. After success, the kit in Kits with exactly that
        /// name has its CurrentAffectation updated from the same DTO. If no kit matches, only Demo
        /// changes. Kits is raised because the element was changed in place.
        /// </summary>
        private async Task OnAffectationCommand(string kit)
        {
            if (!IsConnected)
            {
                return;
            }

            if (await _dialogService.DisplayAlertAsync(Loc["Message_Alert"], string.Format(Loc["Message_DemoAffectConfirmation"], kit), Loc["Global_Yes"], Loc["Global_No"]))
            {
                var updatedDemo = await _demosServices.UpdateDemoStatusAsync(Demo.Id, 1, kit);
                if (updatedDemo != null)
                {
                    Demo.UpdateWithDto(updatedDemo);
                    RaisePropertyChanged("Demo");
                    RaisePropertyChanged("CanAffect");
                    
                    var affectationKit = Kits.FirstOrDefault(f => f.Kit == kit);
                    if(affectationKit != null)
                    {
                        affectationKit.CurrentAffectation.UpdateWithDto(updatedDemo);
                        RaisePropertyChanged("Kits");
                    }
                }
            }
        }

        /// <summary>
        /// Loads the demo passed by the previous page and starts a refresh. The refresh runs in the
        /// background, so this method returns before the kits arrive.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            Demo = parameters.GetValue<DemoInfoViewModel>("Demo");
            RefreshCommand.Execute(null);
        }
    }
}
