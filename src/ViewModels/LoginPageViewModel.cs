/*
 * Backs the login screen, which handles language choice, credential entry and the login call. At
 * construction the language comes from the saved user setting. Failing that it uses the device UI
 * language when that is nl, fr or de, and otherwise nl. Each choice is written back to the
 * settings. A successful login performs absolute navigation to the landing page.
 */
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Infrastructure.Resources;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class LoginPageViewModel : ViewModelBase
    {
        #region privates
        private readonly IUserServices _userServices;
        private readonly ILogger _logger;
        private readonly IAppState _appState;
        #endregion privates

        #region properties
        private bool isOnError;
        private bool rememberMe;
        private string selectedLanguage;
        private string username;
        private string password;

        public bool IsOnError { get => isOnError; set => SetProperty(ref isOnError, value); }
        public bool RememberMe { get => rememberMe; set => SetProperty(ref rememberMe, value); }
        public string SelectedLanguage { get => selectedLanguage; set { SetProperty(ref selectedLanguage, value); RaisePropertyChanged(nameof(IsFr)); RaisePropertyChanged(nameof(IsNl)); RaisePropertyChanged(nameof(IsDe)); } }

        /// <summary>
        /// Editing either credential clears the error flag so a previous failure stops showing.
        /// </summary>
        public string Username { get => username; set { SetProperty(ref username, value); IsOnError = false; } }
        public string Password { get => password; set { SetProperty(ref password, value); IsOnError = false; } }
        #endregion properties


        #region commands
        public DelegateCommand LoginNonInteractiveCmd { get; }
        public DelegateCommand<string> SelectLanguageCommand { get; }
        public DelegateCommand OpenErrorDetails { get; }
        #endregion commands

        /// <summary>
        /// One flag per supported language, so each language toggle can bind its selected state.
        /// </summary>
        public bool IsFr => SelectedLanguage == "fr";
        public bool IsNl => SelectedLanguage == "nl";
        public bool IsDe => SelectedLanguage == "de";

        #region ctor
        public LoginPageViewModel(INavigationService navigationService, IUserServices userServices, ILogger logger, IAppState appState, ILocalisationManager locManager) : base(navigationService, locManager)
        {
            _userServices = userServices;
            _logger = logger;
            _appState = appState;

            this.IsConnected = _appState.IsConnected;
            RememberMe = false;
            IsOnError = false;
            IsBusy = false;

            SetDeviceLanguage();

            // The login command is enabled only when connected and not busy. Its CanExecute is
            // re-evaluated through RaiseCanExecuteChanged in the connectivity override below.
            this.LoginNonInteractiveCmd = new DelegateCommand(async () => await LoginNonInteractive(), () => IsConnected && !IsBusy);
            this.SelectLanguageCommand = new DelegateCommand<string>(OnSelectLanguage);
            this.OpenErrorDetails = new DelegateCommand(async () => await OnErrorDetailsCommand());
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
        }
        #endregion ctor

        /// <summary>
        /// A saved language takes precedence over the device language; only when none is saved is
        /// the OS culture checked.
        /// </summary>
        private void SetDeviceLanguage()
        {
            // First check if user settings not been set before or if override
            string currentLanguage = _appState.UserSettings.CurrentLanguage;
            if (!string.IsNullOrEmpty(currentLanguage))
            {
                OnSelectLanguage(currentLanguage);
                return;
            }

            // Second check if os language is one of supported
            currentLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            switch (currentLanguage)
            {
                case "nl":
                case "fr":
                case "de":
                    OnSelectLanguage(currentLanguage);
                    break;
                default:
                    OnSelectLanguage("nl");
                    break;
            }
        }

        #region private methods
        /// <summary>
        /// Saves the language into user settings at once and notifies Loc, so every localised
        /// binding refreshes.
        /// </summary>
        private void OnSelectLanguage(string language)
        {
            SelectedLanguage = language;
            _appState.UserSettings.CurrentLanguage = language;
            RaisePropertyChanged(nameof(Loc));
        }

        private async Task OnErrorDetailsCommand()
        {
            await Application.Current.MainPage.DisplayAlert(Loc[Messages.Error_WrongCredentials], Loc[Messages.Error_WrongCredentialsDetails], "Ok");
        }
        #endregion private methods

        #region Mother override methods
        /// <summary>
        /// Connectivity changes IsConnected, which the login command's CanExecute reads.
        /// </summary>
        protected override void OnConnectivityChangedMessage(object obj, ConnectivityChangedMessage mess)
        {
            base.OnConnectivityChangedMessage(obj, mess);
            LoginNonInteractiveCmd.RaiseCanExecuteChanged();
        }
        #endregion Mother override methods

        /// <summary>
        /// An empty username or password sets the error without calling the service. The flags are
        /// cleared only after the navigation completes.
        /// </summary>
        private async Task LoginNonInteractive()
        {
            if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
            {
                IsOnError = true;
                return;
            }

            IsOnError = false;
            IsBusy = true;
            if (await _userServices.LoginAsync(this.Username, this.Password, RememberMe))
            {
                // The leading slash makes the Prism navigation absolute, so the login page is
                // replaced by a master page holding a navigation page with the landing page.
                await _navigationService.NavigateAsync($"/{nameof(PageNames.MasterPage)}/{nameof(PageNames.NavigationPage)}/{nameof(PageNames.LandingPage)}");
                IsBusy = false;
                IsOnError = false;
            }
            else
            {
                IsBusy = false;
                IsOnError = true;
            }
        }
    }
}
