/*
 * Backs the settings screen: it handles language choice, cache clearing and switching between the
 * user's contexts, reading from and writing to the shared app state. The constructor seeds the
 * bound values from app state before it creates the commands. Picking a language saves it at once.
 * Clearing caches and a successful context switch both end in absolute navigation, which resets
 * the page stack.
 */
using FFImageLoading.Cache;

using Prism.Commands;
using Prism.Navigation;

using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Common;

using Xamarin.Essentials;

using System;
using System.Collections.Generic;
using System.Linq;

using FFImageLoading;
using System.Threading.Tasks;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
		private readonly ICacheManager _cacheManager;
		private readonly IAppState _appState;
		private readonly IUserServices _userServices;
		private string selectedLanguage;
		private string selectedUserId;
		private List<string> userIds;
		private string errorMessage;
		private string appVersion;

		public DelegateCommand OnSaveSettingsCommand { get; set; }
		public DelegateCommand OnVacumCacheCommand { get; set; }
		public DelegateCommand OnChangeContextCommand { get; set; }

		public DelegateCommand OnTitleHoldCommand { get; set; }

		public List<string> Languages { get; set; } = new List<string>()
		{
			"FR","NL","DE"
		};

		public string SelectedLanguage
		{
			get { return selectedLanguage; }
			set
			{
				SetProperty(ref selectedLanguage, value);
                if (value != null)
                {
					// Any non-null selection is persisted immediately, so there is no separate
					// save step in the view.
					OnSaveSettingsCommand.Execute();

				}
			}
		}

		public string SelectedUserId
		{
			get { return selectedUserId;  }
			set { 
				SetProperty(ref selectedUserId, value);
				ErrorMessage = "";
				// The button's enabled state depends on the selection, so it is refreshed on every
				// change.
				RaisePropertyChanged(nameof(CanChangeContext));
			}
		}

		public List<string> UserIds
		{
			get { return userIds; }
			set
			{
				SetProperty(ref userIds, value);
				RaisePropertyChanged(nameof(IsContextVisible));
			}
		}

		public string ErrorMessage
		{
			get { return errorMessage; }
			set { SetProperty(ref errorMessage, value); }
		}

		public string AppVersion
		{
			get { return appVersion; }
			set { SetProperty(ref appVersion, value); }
		}

		public bool CanChangeContext
		{
			get { return _appState.UserInfo.UserId != SelectedUserId; }
		}

		public bool IsContextVisible
		{
			// A null list gives null, which compares as false, so the picker only shows with two
			// or more contexts.
			get { return UserIds?.Count > 1; }
		}

		public SettingsViewModel(INavigationService navigationService, ICacheManager cacheManager, ILocalisationManager locManager, IAppState appState,IUserServices userServices) : base(navigationService, locManager)
		{
			_cacheManager = cacheManager;
			_appState = appState;
			_userServices = userServices;

			AppVersion = $"V. {AppInfo.VersionString}";
			// The field is set directly because the setter would call OnSaveSettingsCommand, which
			// is still null at this point.
			selectedLanguage = _appState.UserSettings.CurrentLanguage.ToUpper();
			UserIds = _appState.UserInfo.UserContexts.Select(s=>s.UserId).ToList();
			SelectedUserId = _appState.UserInfo.UserId;

			OnSaveSettingsCommand = new DelegateCommand(OnSaveSettings);
			OnVacumCacheCommand = new DelegateCommand(OnVacumCache);
			OnChangeContextCommand = new DelegateCommand(OnChangeContext);
			OnTitleHoldCommand = new DelegateCommand(async () => { await OnTitleHoldAsync(); });
		}

		public async Task OnTitleHoldAsync()
		{
		}

		private async void OnSaveSettings()
		{
			// Stored lowercase but shown uppercase: picking "FR" saves "fr".
			_appState.UserSettings.CurrentLanguage = SelectedLanguage.ToLower();
			// Raising Loc makes bound texts re-read translations in the new language.
			RaisePropertyChanged(nameof(Loc));
			await _cacheManager.InsertObjectAsync(key: nameof(UserSettings), obj: _appState.UserSettings);

		}

		private async void OnVacumCache()
		{
			await _cacheManager.InvalidateAll();
			await ImageService.Instance.InvalidateCacheAsync(CacheType.All);
			await _navigationService.NavigateAsync("/LoginPage");
		}

		private async void OnChangeContext()
		{
			// This guards against double taps while a switch is in flight, and against
			// reconnecting to the current context.
			if (IsBusy || _appState.UserInfo.UserId == SelectedUserId) return;
			IsBusy = true;
			if(await _userServices.ConnectAs(SelectedUserId))
			{
				ErrorMessage = "";
				await _navigationService.NavigateAsync("/MasterPage/NavigationPage/LandingPage");
			}
			else
			{
				// On failure the page stays put; choosing another id clears this message through
				// the SelectedUserId setter.
				ErrorMessage = Loc["Error_UserIdIsNotValid"];
			}
			IsBusy = false;
		}
	}
}
