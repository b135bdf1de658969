// Stand-in for Prism's application and container (Prism, Prism.Ioc, Prism.Unity) on the real Unity container, written from the app's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Prism.Unity;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        void Register<TFrom, TTo>() where TTo : TFrom;

        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        void RegisterInstance<T>(T instance);

        /// <summary>A page without view model: it keeps its own BindingContext.</summary>
        void RegisterForNavigation<TView>(string name = null) where TView : Page;

        void RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page;
    }
}

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        /// <summary>The running app (Xamarin.Forms' Application.Current, set by the base constructor).</summary>
        public static new PrismApplicationBase Current => Application.Current as PrismApplicationBase;

        public IContainerProvider Container => ContainerExtension;

        internal UnityContainerExtension ContainerExtension { get; }

        /// <summary>The app-level navigation service: it navigates from the page currently shown.</summary>
        protected INavigationService NavigationService { get; }

        protected PrismApplicationBase(IPlatformInitializer initializer)
        {
            ContainerExtension = new UnityContainerExtension();
            NavigationService = new PageNavigationService(ContainerExtension, null);
            ContainerExtension.RegisterInstance(NavigationService);
            ContainerExtension.RegisterSingleton<IPageDialogService, PageDialogService>();
            initializer?.RegisterTypes(ContainerExtension);
            RegisterTypes(ContainerExtension);
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer = null) : base(initializer)
        {
        }
    }

    public class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        readonly Dictionary<string, Type> _viewModels = new Dictionary<string, Type>();

        public IUnityContainer Instance { get; } = new UnityContainer();

        public object Resolve(Type type) => Instance.Resolve(type);

        public T Resolve<T>() => Instance.Resolve<T>();

        public void Register<TFrom, TTo>() where TTo : TFrom => Instance.RegisterType<TFrom, TTo>();

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom =>
            Instance.RegisterType<TFrom, TTo>(new ContainerControlledLifetimeManager());

        public void RegisterInstance<T>(T instance) => Instance.RegisterInstance(instance);

        public void RegisterForNavigation<TView>(string name = null) where TView : Page =>
            RegisterForNavigation(typeof(TView), null, name);

        public void RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page =>
            RegisterForNavigation(typeof(TView), typeof(TViewModel), name);

        void RegisterForNavigation(Type view, Type viewModel, string name)
        {
            name = name ?? view.Name;
            // Pages are built with their parameterless constructor where they have one
            // (Unity would otherwise pick NavigationPage(Page root) with a blank page).
            if (view.GetConstructor(Type.EmptyTypes) != null)
                Instance.RegisterType(typeof(object), view, name, new InjectionConstructor());
            else
                Instance.RegisterType(typeof(object), view, name);
            _viewModels[name] = viewModel;
        }

        /// <summary>
        /// The page registered under that name, with its view model (if registered) as BindingContext;
        /// the view model gets a navigation service bound to that page.
        /// </summary>
        internal Page CreatePage(string name)
        {
            if (!_viewModels.TryGetValue(name, out var viewModel))
                throw new KeyNotFoundException($"No page is registered for navigation under the name '{name}'.");
            var page = (Page)Instance.Resolve(typeof(object), name);
            if (viewModel != null)
            {
                var navigation = new PageNavigationService(this, page);
                // Scoped to the view model's own constructor: services it needs (singletons among them)
                // keep the app-level service.
                page.BindingContext = Instance.Resolve(viewModel,
                    new ParameterOverride(typeof(INavigationService), navigation).OnType(viewModel));
            }
            return page;
        }
    }
}
