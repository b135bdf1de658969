/*
 * Holds a list of post media for display and a command to go back. The list is not loaded here; it
 * is taken from the navigation parameters under the key "Medias" when the page is navigated to.
 */
using Plugin.Media.Abstractions;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Dto;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class NewsMediasViewModel : ViewModelBase
    {
        #region [ Variables ] 

        private readonly IAppState _appState;
        private readonly ILogger _logger;
        private readonly IUserServices _userServices;
        private ObservableCollection<PostMediaViewModel> medias;
        private ICommand navigateBackCommand;
        #endregion

        #region [ Props ]
        public ObservableCollection<PostMediaViewModel> Medias
        {
            get => medias;
            set => SetProperty(ref medias, value);
        }
        public ICommand NavigateBackCommand
        {
            get => navigateBackCommand;
            set => SetProperty(ref navigateBackCommand, value);
        }

        #endregion

        #region [ Ctors ]
        public NewsMediasViewModel(
            INavigationService navigationService,
            ILocalisationManager locManager,
            IAppState appState,
            ILogger logger,
            IUserServices userServices)
            : base(navigationService, locManager)
        {
            _appState = appState;
            _logger = logger;
            _userServices = userServices;

            // Going back pops the current page through the navigation service.
            NavigateBackCommand = new Command(async () =>
            {
                await _navigationService.GoBackAsync();
            });
        }
        #endregion

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // If the key is absent, Medias keeps its previous value, which is null before any
            // navigation supplies it.
            if (parameters.ContainsKey("Medias"))
            {
                Medias = parameters.GetValue<ObservableCollection<PostMediaViewModel>>("Medias");
            }
        }
    }
}
