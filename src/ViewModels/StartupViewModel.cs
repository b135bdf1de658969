/*
 * Runs when the startup screen is shown. It restores the cached config, user info and settings,
 * refreshes the token if needed, applies the saved colour theme and then decides where to go. A
 * build number below the configured minimum stops there with IsOldVersion set. Otherwise a loaded
 * user goes to the main page and anyone else to the login page. The cache loads run one after
 * another before anything reads _appState.
 */
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using Victoria.DelegateApp.Portable.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class StartupViewModel : ViewModelBase
    {
        #region Fields

        readonly IAppState _appState;
        readonly ILogger _logger;
        readonly IUserServices _userServices;

        bool isOldVersion;

        #endregion Fields

        #region Properties

        public bool IsOldVersion { get => isOldVersion; set => SetProperty(ref isOldVersion, value); }

        #endregion Properties

        #region Constructors

        public StartupViewModel(INavigationService navigationService, ILocalisationManager locManager,
            IAppState appState, ILogger logger, IUserServices userServices) : base(navigationService, locManager)
        {
            _appState = appState;
            _logger = logger;
            _userServices = userServices;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// This is async void because it overrides a void Prism hook, so the navigation caller
        /// cannot await it or observe its exceptions.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            await _userServices.LoadAppConfigFromCacheAsync();
            await _userServices.LoadUserInfoFromCacheAsync();
            await _userServices.LoadUserSettingsFromCacheAsync();
            await _userServices.RefreshTokenIfNeededAsync();
            SetTheme();
            _eventTracker.SendEvent("Config_StartupStatus", "Status", _appState.IsConnected ? "Connected" : "Not connected");

            int versionNumber;
            // A non-numeric BuildString leaves versionNumber at 0, which the check below lets
            // through as unknown; build "120" with MinVersionToRun 125 counts as too old.
            int.TryParse(AppInfo.BuildString, out versionNumber);

            if (versionNumber != 0 && versionNumber < _appState.AppConfig.MinVersionToRun)
            {
                _eventTracker.SendEvent("Config_AppVersionTooOld", "DelegateId", _appState.UserInfo.UserId);
                // The same condition is tested again after the profile load, against
                // _appState.AppConfig.MinVersionToRun as it stands at that point.
                await _userServices.LoadProfileAsync(_appState.UserInfo.UserId);
                if (versionNumber != 0 && versionNumber < _appState.AppConfig.MinVersionToRun)
                {
                    // Returns without navigating, so the startup page stays shown with
                    // IsOldVersion bound true.
                    IsOldVersion = true;
                    return;
                }
            }

            if (_appState.UserInfo.IsLoaded)
            {
                // Not awaited, so opening the main screen is not delayed by the profile refresh.
                // Its exceptions go unobserved. Offline, the cached profile stays: a failed load would log out.
                if (_appState.IsConnected)
                    Task.Run(async () => await _userServices.LoadProfileAsync(_appState.UserInfo.UserId));

                // App.TargetPage is appended as the last segment of the route.
                await _navigationService.NavigateAsync($"MasterPage/NavigationPage/{App.TargetPage}");
            }
            else
            {
                try
                {
                    // The leading slash makes this an absolute Prism route, which replaces the
                    // navigation stack.
                    await _navigationService.NavigateAsync("/LoginPage");
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Maps the saved theme name to a resource dictionary type merged into the application
        /// resources; a null or unknown name falls to the default branch and gets blue.
        /// </summary>
        void SetTheme()
        {
            switch (_appState.UserSettings.LastTheme)
            {
                case "Blue":
                    Prism.PrismApplicationBase.Current.Resources.MergedWith = typeof(ResourcesBlue);
                    break;

                case "Green":
                    Prism.PrismApplicationBase.Current.Resources.MergedWith = typeof(ResourcesGreen);
                    break;
                case "Purple":
                    Prism.PrismApplicationBase.Current.Resources.MergedWith = typeof(ResourcesPurple);
                    break;

                case "Yellow":
                    Prism.PrismApplicationBase.Current.Resources.MergedWith = typeof(ResourcesYellow);
                    break;

                default:
                    Prism.PrismApplicationBase.Current.Resources.MergedWith = typeof(ResourcesBlue);
                    break;
            }
        }

        #endregion Methods
    }
}
