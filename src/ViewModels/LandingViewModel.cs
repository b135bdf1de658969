/*
 * Backs the landing page. It shows a welcome message with the user's name title-cased under French
 * culture rules, exposes the user's last challenge, and navigates to pages chosen by name. A
 * UserChangedMessage subscription rebuilds the welcome text and challenge from the new user, and
 * Destroy removes it.
 */
using Microsoft.AppCenter;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Infrastructure.Resources;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Common;
using Victoria.DelegateApp.Portable.Services;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class LandingViewModel : ViewModelBase
    {
        private readonly IAppState _appState;
        private ICommand onPageSelection;
        private string welcomeMessage;
        private int lastChallengeId;

        public ICommand OnPageSelection { get => onPageSelection; set => SetProperty(ref onPageSelection, value); }
        public string WelcomeMessage { get => welcomeMessage; set => SetProperty(ref welcomeMessage, value); }
        /// <summary>
        /// Notifies HasLastChallenge and LastChallengeName because both are derived from this id.
        /// </summary>
        public int LastChallengeId { get => lastChallengeId; set { SetProperty(ref lastChallengeId, value); RaisePropertyChanged(nameof(HasLastChallenge)); RaisePropertyChanged(nameof(LastChallengeName)); } }
        public bool IsCompany => _appState.UserInfo.Current.DelegateType == DelegateType.Company;
        /// <summary>
        /// Zero, the default int, means the user has no last challenge.
        /// </summary>
        public bool HasLastChallenge => lastChallengeId != default(int);
        public string LastChallengeName => Loc[string.Format(Messages.Challenge_X, LastChallengeId)];

        public LandingViewModel(INavigationService navigationService, ILocalisationManager locManager, IAppState appState) : base(navigationService, locManager)
        {
            _appState = appState;
            LastChallengeId = _appState.UserInfo.Current.LastChallengeId;

            // The name is lowered first so that ToTitleCase also recases names stored in capitals,
            // for example turning "ANNE" into "Anne". A missing user or name gives an empty
            // string.
            TextInfo textInfo = new CultureInfo("fr-FR", false).TextInfo;
            this.WelcomeMessage = string.Format(Loc[Messages.Message_LandingWelcomeMessage], textInfo.ToTitleCase(_appState.UserInfo.Current?.FullName?.ToLower() ?? string.Empty));

            MessagingCenter.Subscribe<object, UserChangedMessage>(this, string.Empty, OnUserChangedMessage);

            this.OnPageSelection = new Command<string>(async (string pageName) => await NavigateToPageAsync(pageName));
        }

        /// <summary>
        /// The welcome text is rebuilt even without a current user, using an empty name, but
        /// LastChallengeId keeps its old value in that case.
        /// </summary>
        private void OnUserChangedMessage(object arg1, UserChangedMessage mess)
        {
            TextInfo textInfo = new CultureInfo("fr-FR", false).TextInfo;
            this.WelcomeMessage = string.Format(Loc[Messages.Message_LandingWelcomeMessage], textInfo.ToTitleCase(mess.UserInfo.Current?.FullName?.ToLower() ?? string.Empty));
            if (mess.UserInfo.Current != null)
            {
                LastChallengeId = mess.UserInfo.Current.LastChallengeId;
            }
            RaisePropertyChanged(nameof(IsCompany));
        }

        /// <summary>
        /// The dashboard page is never navigated to from here; it shows an alert instead. A null
        /// page name is passed on as an empty string.
        /// </summary>
        private async Task NavigateToPageAsync(string pageName)
        {
            if (pageName == nameof(PageNames.DashboardPage))
            {
                await Application.Current.MainPage.DisplayAlert("Beta version", Loc[Messages.Message_BetaNotAvailableYet], "Ok");
            }
            else
            {
                await _navigationService.NavigateAsync(pageName ?? "");
            }
        }
        #region Base override
        public override void Destroy()
        {
            base.Destroy();
            MessagingCenter.Unsubscribe<object, UserChangedMessage>(this, string.Empty);
        }
        #endregion Base override
    }
}
