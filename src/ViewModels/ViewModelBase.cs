/*
 * Base class for page view models. It holds the navigation service, the localisation manager and
 * an event tracker, and keeps IsConnected and the Loc bindings current through MessagingCenter.
 * The subscriptions are made in the constructor and removed in Destroy, which Prism calls through
 * IDestructible when the page is torn down. The navigation hooks are empty virtuals that
 * subclasses override.
 */
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;
using Victoria.DelegateApp.Portable.Infrastructure.Interfaces;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Interfaces;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class ViewModelBase : BindableBase, INavigationAware, IDestructible
    {
        #region Fields

        string _title;
        bool isConnected;
        bool isBusy;

        #endregion Fields

        #region Properties
        protected INavigationService _navigationService { get; private set; }
        protected IEventTracker _eventTracker { get; private set; }
        public ILocalisationManager Loc { get; private set; }
        public string Title
        {
            get => _title; set => SetProperty(ref _title, value);
        }

        public bool IsConnected
        {
            get => isConnected; set => SetProperty(ref isConnected, value);
        }

        public bool IsBusy
        {
            get => isBusy; set => SetProperty(ref isBusy, value);
        }

        #endregion Properties

        #region Constructors

        public ViewModelBase(INavigationService navigationService, ILocalisationManager loc)
        {
            _navigationService = navigationService;
            Loc = loc;

            // Taken from the Xamarin.Forms DependencyService rather than from the constructor.
            _eventTracker = DependencyService.Get<IEventTracker>();
            // Unless ToString is overridden, this is the full type name, so
            // "...ViewModels.StartupViewModel" gives the screen name "StartupViewModel".
            _eventTracker.SetScreenName(this.ToString().Split('.').LastOrDefault());

            // Both subscriptions use an empty message name and sender type object, so only sends
            // with that same name and sender type reach this view model.
            MessagingCenter.Subscribe<object, ConnectivityChangedMessage>(this, string.Empty, OnConnectivityChangedMessage);
            MessagingCenter.Subscribe<object, CultureChangedMessage>(this, string.Empty, OnCultureChanged);
        }

        #endregion Constructors

        #region Methods

        protected virtual void OnConnectivityChangedMessage(object obj, ConnectivityChangedMessage mess)
        {
            // IsConnected changes only through these messages, so it stays false until the first
            // message arrives.
            IsConnected = mess.IsConnected;
        }

        protected virtual void OnCultureChanged(object obj, CultureChangedMessage mess)
        {
            // The Loc instance stays the same; raising the change makes bindings read the
            // localised strings again in the new culture.
            RaisePropertyChanged("Loc");
        }

        /// <summary>
        /// Runs the function on the thread pool; its result or exception comes back through the
        /// returned task.
        /// </summary>
        public Task<T> RunAsync<T>(Func<Task<T>> function) => Task.Run(async () => await function());


        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)

        {
        }

        public async Task<INavigationResult> NavigateAsync(string pageName) =>
            await _navigationService.NavigateAsync(pageName);


        /// <summary>
        /// An override that skips base keeps both subscriptions and so keeps receiving messages.
        /// </summary>
        public virtual void Destroy()
        {
            MessagingCenter.Unsubscribe<object, ConnectivityChangedMessage>(this, string.Empty);
            MessagingCenter.Unsubscribe<object, CultureChangedMessage>(this, string.Empty);
        }

        #endregion Methods
    }
}
