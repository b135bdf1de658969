/*
 * Starts the app on Prism with the Unity container. RegisterTypes fills the container with
 * app-wide services and with the pages reachable by navigation. OnInitialized, which Prism runs
 * after registration, loads the XAML resources and navigates to the startup page. Services are
 * registered as shared instances, so every view model that asks for one gets the same object. The
 * static properties hold app-wide values that any code can read or set without going through the
 * container.
 */
using System.IO;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Models.Common;
using Victoria.DelegateApp.Portable.Repositories;
using Victoria.DelegateApp.Portable.Services;
using Victoria.DelegateApp.Portable.ViewModels;
using Victoria.DelegateApp.Portable.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        /// <summary>
        /// The page the main screen opens on after the start page.
        /// </summary>
        public static PageNames TargetPage { get; set; } = PageNames.LandingPage;
        /// <summary>
        /// These are static and shared by the whole process, and each holds its type's default
        /// until some code assigns it.
        /// </summary>
        public static string CurrentContext { get; set; }
        public static string CurrentLanguage { get; set; }
        public static Theme CurrentTheme { get; set; }

        /// <summary>
        /// A null initializer means no platform-specific types are added to the container before
        /// RegisterTypes runs.
        /// </summary>
        public App() : this(null) { }

        public App(IPlatformInitializer initializer) : base(initializer) { }

        protected override async void OnInitialized()
        {
            // Loads the resources from App.xaml. It must run before navigating, since pages built
            // during navigation look up application resources, as VicControl does in
            // GetStaticResource.
            InitializeComponent();

            // Prism registers each page under its class name, so the enum name here must match the
            // StartupPage class for the lookup to succeed.
            await NavigationService.NavigateAsync(nameof(PageNames.StartupPage));
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // A ready-made instance: the same object is handed out on every resolve, and it caches
            // under a "cache" folder inside the platform's app data directory.
            containerRegistry.RegisterInstance<ICacheManager>(new FileCacheManager(Path.Combine(FileSystem.AppDataDirectory, "cache")));
            // Each singleton is built on its first resolve and reused after that. Constructor
            // dependencies are filled from the registrations in this method when resolving, not
            // while registering.
            containerRegistry.RegisterSingleton<ILogger, Logger>();
            containerRegistry.RegisterSingleton<ILocalisationManager, LocalisationManager>();
            containerRegistry.RegisterSingleton<IAppState, AppState>();
            containerRegistry.RegisterSingleton<IApiRepository, ApiRepository>();
            containerRegistry.RegisterSingleton<IStorageRepository, AzureStorageRepository>();
            containerRegistry.RegisterSingleton<IUserServices, UserServices>();
            containerRegistry.RegisterSingleton<INewsServices, NewsServices>();
            containerRegistry.RegisterSingleton<IDemosServices, DemosServices>();
            containerRegistry.RegisterSingleton<IDashboardServices, DashboardServices>();
            containerRegistry.RegisterSingleton<IContactServices, ContactServices>();
            containerRegistry.RegisterSingleton<ICatalogServices, CatalogServices>();
            containerRegistry.RegisterSingleton<IViewModelsFactory, ViewModelsFactory>();

            containerRegistry.RegisterForNavigation<NavigationPage>();
            // Each page is paired with its view model, which Prism creates and sets as the page's
            // BindingContext when the page is navigated to.
            containerRegistry.RegisterForNavigation<StartupPage, StartupViewModel>();
            containerRegistry.RegisterForNavigation<LoginPage, LoginPageViewModel>();
            containerRegistry.RegisterForNavigation<MasterPage, MasterPageViewModel>();
            containerRegistry.RegisterForNavigation<LandingPage, LandingViewModel>();
            containerRegistry.RegisterForNavigation<DashboardPage, DashboardViewModel>();
            containerRegistry.RegisterForNavigation<NewsPage, NewsViewModel>();
            containerRegistry.RegisterForNavigation<PostPage, PostPageViewModel>();
            containerRegistry.RegisterForNavigation<NewsMediasPage, NewsMediasViewModel>();
            containerRegistry.RegisterForNavigation<CatalogPage, CatalogViewModel>();
            containerRegistry.RegisterForNavigation<ArticleDetailPage, ArticleDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<ContactsPage, ContactsPageViewModel>();
            containerRegistry.RegisterForNavigation<ContactDetailPage, ContactDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<DemosPage, DemosPageViewModel>();
            containerRegistry.RegisterForNavigation<DemoDetailPage, DemoDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<AffectationsPage, AffectationsPageViewModel>();
            containerRegistry.RegisterForNavigation<AffectationDetailPage, AffectationDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<AvailabilityPage, AvailabilityPageViewModel>();
            containerRegistry.RegisterForNavigation<SettingsPage, SettingsViewModel>();
            containerRegistry.RegisterForNavigation<SupportPage, SupportPageViewModel>();
        }
    }
}
