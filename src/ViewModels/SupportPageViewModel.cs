/*
 * Lets the user type a user id and connect as that user. ResolvedUserId upper-cases the input and
 * prefixes the current context unless the input already starts with FR, BE or DE. The command runs
 * OnChangeContext, which passes the resolved id to ConnectAs and then either navigates to the
 * landing page or shows a localised error.
 */
using Prism.Commands;
using Prism.Navigation;
using System;
using Victoria.DelegateApp.Portable.Interfaces;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class SupportPageViewModel : ViewModelBase
    {
        readonly IAppState _appState;
        readonly IUserServices _userServices;

        string userId;

        /// <summary>
        /// Also notifies ResolvedUserId, since that value is derived from UserId.
        /// </summary>
        public string UserId { get => userId; set { SetProperty(ref userId, value); RaisePropertyChanged(nameof(ResolvedUserId)); } }

        public string ResolvedUserId
        {
            get
            {
                if (string.IsNullOrWhiteSpace(UserId))
                {
                    return "";
                }
                else if (UserId.ToUpper().StartsWith("FR")
                    || UserId.ToUpper().StartsWith("BE")
                    || UserId.ToUpper().StartsWith("DE"))
                {
                    return UserId.ToUpper();
                }
                else
                {
                    // If Context is "FR", input "ab12" gives "FRAB12", while input "be34" is
                    // returned earlier as "BE34".
                    return _appState.UserInfo.Current.Context + UserId.ToUpper();
                }
            }
        }

        string errorMessage;

        public string ErrorMessage { get => errorMessage; set => SetProperty(ref errorMessage, value); }

        public DelegateCommand OnChangeContextCommand { get; set; }

        public SupportPageViewModel(INavigationService navigationService, ILocalisationManager locManager,
            IAppState appState, IUserServices userServices) : base(navigationService, locManager)
        {
            _appState = appState;
            _userServices = userServices;
            OnChangeContextCommand = new DelegateCommand(OnChangeContext);
        }


        async void OnChangeContext()
        {
            // Blank input does nothing and leaves any earlier ErrorMessage as it was.
            if (string.IsNullOrWhiteSpace(UserId))
            {
                return;
            }
            else
            {
                var result = await _userServices.ConnectAs(ResolvedUserId);

                if (result)
                {
                    ErrorMessage = "";
                    // The absolute route resets the navigation stack onto the landing page.
                    await _navigationService.NavigateAsync($"/MasterPage/NavigationPage/LandingPage");
                }
                else
                {
                    ErrorMessage = Loc["Error_UserIdIsNotValid"];
                }
            }
        }
    }
}
