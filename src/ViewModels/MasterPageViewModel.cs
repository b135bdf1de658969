/*
 * Drives the side menu. It builds the menu items from the current user's delegate type and support
 * flag, shows the user's name, id and profile image, and navigates when an item is selected. Four
 * fixed Theme objects are offered; choosing one merges its resource type into the application
 * resources and stores its name in the cached user settings. A UserChangedMessage subscription,
 * held until Destroy, refreshes the header and menu. Logout either switches a connected-as user
 * back to the login user or logs out and opens LoginPage.
 */
using Prism.Commands;
using Prism.Navigation;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Models.Common;
using Victoria.DelegateApp.Portable.Services;
using Xamarin.Forms;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class MasterPageViewModel : ViewModelBase
    {
		private readonly IAppState _appState;
		private readonly IUserServices _userServices;
		private readonly ICacheManager _cacheManager;
		private Theme currentTheme;
		private List<SlideMenuItem> menuItems;
		private SlideMenuItem selectedMenuItem;
		private string profileImage;
		private string fullName;
		private int delegateId;

		public ICommand OnNavigateCommand { get; set; }
        public DelegateCommand<string> OnChangeThemeCommand { get; set; }
        public DelegateCommand OnLogoutCommand { get; set; }
		public Theme CurrentTheme
		{
			get { return currentTheme; }
			set
			{
				// Null is ignored, and a theme with the current Name changes nothing, so resources
				// are merged only on a real change.
				if (value == null) return;
				if (value.Name != currentTheme?.Name)
				{
					SetProperty(ref currentTheme, value);
					// Merges the chosen theme's resource dictionary type into the application's
					// resources.
					App.Current.Resources.MergedWith = value.ResourceType;
				}
			}
		}

		public List<Theme> Themes { get; set; }

		/// <summary>
		/// Themes holds these same instances, so IsSelected set through either is seen through
		/// both.
		/// </summary>
		public Theme ThemePurple { get; set; } = new Theme()
		{ Name = "Purple", Color = Color.Purple, ResourceType = typeof(ResourcesPurple) };
		public Theme ThemeGreen { get; set; } = new Theme()
		{ Name = "Green", Color = Color.Green, ResourceType = typeof(ResourcesGreen) };
		public Theme ThemeYellow { get; set; } = new Theme()
		{ Name = "Yellow", Color = Color.Yellow, ResourceType = typeof(ResourcesYellow) };
		public Theme ThemeBlue { get; set; } = new Theme()
		{ Name = "Blue", Color = Color.Blue, ResourceType = typeof(ResourcesBlue) };

		public List<SlideMenuItem> MenuItems
		{
			get { return menuItems; }
			set { SetProperty(ref menuItems, value); }
		}
		
		public SlideMenuItem SelectedMenuItem
		{
			get { return selectedMenuItem; }
			set
			{
				// Every set, including the null that NavigationAsync writes back, runs
				// OnNavigateCommand; null then returns at once there, which ends the loop.
				SetProperty(ref selectedMenuItem, value);
				OnNavigateCommand.Execute(value);
			}
		}

		public string ProfileImage
		{
			get { return profileImage; }
			set { SetProperty(ref profileImage, value); }
		}

		public string FullName
		{
			get { return fullName; }
			set { SetProperty(ref fullName, value); }
		}

		public int DelegateId
		{
			get { return delegateId; }
			set { SetProperty(ref delegateId, value); }
		}

		public MasterPageViewModel(INavigationService navigationService, IUserServices userServices, ILocalisationManager locManager, IAppState appState, ICacheManager cacheManager)
            : base(navigationService, locManager)
        {
			_appState = appState;
			_userServices = userServices;
			_cacheManager = cacheManager;
            OnNavigateCommand = new Command<SlideMenuItem>(async item => await this.NavigationAsync(item));
			OnChangeThemeCommand = new DelegateCommand<string>(OnThemeChange);
			OnLogoutCommand = new DelegateCommand(async () => { await OnLogoutAsync(); });

			Themes = new List<Theme>() { ThemeBlue, ThemeGreen, ThemeYellow, ThemePurple };
			BuildMenu();

			MessagingCenter.Subscribe<object, UserChangedMessage>(this, string.Empty, OnUserChangedMessage);
			
			// The header is filled only for a loaded user; otherwise it waits for a
			// UserChangedMessage.
			if (appState.UserInfo.IsLoaded)
			{
				FullName = appState.UserInfo.Current.FullName;
				DelegateId = appState.UserInfo.Current.DelegateId;
				// The image path is the configured folder joined with the user's file name.
				ProfileImage = Path.Combine(_appState.AppConfig.ProfileImagePath, appState.UserInfo.Current.ProfileImage); 
			}
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
			// Reapplies the last saved theme each time the page is shown; a null or unknown name
			// falls back to blue.
			OnThemeChange(_appState.UserSettings?.LastTheme);
		
        }

        private void OnUserChangedMessage(object arg1, UserChangedMessage mess)
        {
			if (mess.UserInfo.IsLoaded)
			{
				FullName = mess.UserInfo.Current.FullName;
				DelegateId = mess.UserInfo.Current.DelegateId;
				ProfileImage = Path.Combine(_appState.AppConfig.ProfileImagePath, mess.UserInfo.Current.ProfileImage); 
			}

			// Rebuilt on every message, because the entries depend on the current user's
			// DelegateType and support flag.
			BuildMenu();
        }

        private async System.Threading.Tasks.Task NavigationAsync(SlideMenuItem item)
		{
			if (item == null) return;

			// An item whose IsAvailable is false is listed but does not navigate.
			if(!item.IsAvailable)
			{
				return;
			}

			await _navigationService.NavigateAsync(item.Path);
			// Clearing the selection lets the same item be chosen again.
			SelectedMenuItem = null;
		}

		private void BuildMenu()
		{
			// Writes the field, not the property, so the Add calls go to the new list without a
			// notification each; one change is raised at the end.
			menuItems = new List<SlideMenuItem>();

			MenuItems.Add(new SlideMenuItem()
			{
				Title = Loc["Menu_Home"],
				IconSource = "picto_dashboard_gray.png",
				Path = "NavigationPage/LandingPage"
			});

			MenuItems.Add(new SlideMenuItem()
			{
				Title = Loc["Menu_Dashboard"],
				IconSource = "picto_dashboard_gray.png",
                Path = "NavigationPage/DashboardPage"
			});

			MenuItems.Add(new SlideMenuItem()
			{
				Title = Loc["Menu_NotificationWall"],
				IconSource = "picto_news_gray.png",
				Path = "NavigationPage/NewsPage",
				IsAvailable = true
			});

			MenuItems.Add(new SlideMenuItem()
			{
				Title = Loc["Menu_Catalog"],
				IconSource = "picto_catalog_gray.png",
                Path = "NavigationPage/CatalogPage"
			});

			// These entries need a DelegateType at or below Manager. Affectations also need
			// Responsable or above, so that entry appears only for types between Responsable and
			// Manager in the enum's order.
			if (_appState.UserInfo.Current.DelegateType <= DelegateType.Manager)
			{
				MenuItems.Add(new SlideMenuItem()
				{
					Title = Loc["Menu_Demos"],
					IconSource = "picto_demos_gray.png",
					Path = "NavigationPage/DemosPage",
					IsAvailable = true
				});

				MenuItems.Add(new SlideMenuItem()
				{
					Title = Loc["Menu_Contacts"],
					IconSource = "picto_contacts_gray.png",
					Path = "NavigationPage/ContactsPage",
					IsAvailable = true
				});

				if (_appState.UserInfo.Current.DelegateType >= DelegateType.Responsable)
				{
					MenuItems.Add(new SlideMenuItem()
					{
						Title = Loc["Menu_Affectations"],
						IconSource = "picto_affectations_gray.png",
						Path = "NavigationPage/AffectationsPage",
						IsAvailable = true
					});
				}

				MenuItems.Add(new SlideMenuItem()
				{

					Title = Loc["Menu_KitsAvailabilities"],
					IconSource = "picto_availabilities_gray.png",
					Path = "NavigationPage/AvailabilityPage",
					IsAvailable = true
				});
			}

			MenuItems.Add(new SlideMenuItem()
			{
				Title = Loc["Menu_Settings"],
				IconSource = "picto_settings_gray.png",
                Path = "NavigationPage/SettingsPage"
			});

			
			// Support logins get this entry whatever their delegate type.
			if(_appState.UserInfo.IsSupport)
			{
				MenuItems.Add(new SlideMenuItem()
				{
					Title = Loc["Menu_Support"],
					IconSource = "picto_settings_gray.png",
					Path = "NavigationPage/SupportPage"
				}); 
			}
			RaisePropertyChanged(nameof(MenuItems));
		}

		private async void OnThemeChange(string themeName)
		{
			// For example, "Red" or null selects ThemeBlue and stores "Blue" as LastTheme.
			var theme = Themes.FirstOrDefault(f => f.Name == themeName);
			if (theme == null) theme = ThemeBlue;
			foreach (var item in Themes)
			{
				// The four names differ, so exactly one theme ends up selected.
				item.IsSelected = item.Name == theme.Name;
			}
			CurrentTheme = theme;
			App.CurrentTheme = theme;

			_appState.UserSettings.LastTheme = theme.Name;
			// The whole UserSettings object is written to the cache under the key "UserSettings".
			await _cacheManager.InsertObjectAsync(nameof(UserSettings), _appState.UserSettings);
		}
		
		private async System.Threading.Tasks.Task OnLogoutAsync()
		{
			// When IsConnectedAs is set, logout only returns the context to LoginUserId and
			// broadcasts a UserChangedMessage, which this view model also receives to rebuild its
			// header and menu. Otherwise the session ends and the absolute "/LoginPage" URI resets
			// the navigation stack.
			if (_appState.UserInfo.Current.IsConnectedAs)
			{
				_appState.UserInfo.SetCurrentUserContext(_appState.UserInfo.LoginUserId);
				MessagingCenter.Send<object, UserChangedMessage>(this, string.Empty, new UserChangedMessage(_appState.UserInfo));
			
			}
			else
			{
				await _userServices.LogoutAsync();
				await _navigationService.NavigateAsync("/LoginPage");
			}

		}

		protected override void OnCultureChanged(object obj, CultureChangedMessage mess)
		{
			base.OnCultureChanged(obj, mess);

			// Menu titles come from Loc, so a culture change rebuilds them in the new language.
			BuildMenu();
		}

        public override void Destroy()
        {
			base.Destroy();
			MessagingCenter.Unsubscribe<object, UserChangedMessage>(this, string.Empty);
		}
    }
}
