// Stand-in for Prism's navigation (Prism.Navigation): parameters, page events and the URI navigation service, written from the app's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Unity;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }

        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);
    }

    public class NavigationParameters : List<KeyValuePair<string, object>>, INavigationParameters
    {
        public object this[string key] => this.FirstOrDefault(p => p.Key == key).Value;

        public void Add(string key, object value) => Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => this.Any(p => p.Key == key);

        /// <summary>The value under that key, cast or converted to T; default when missing.</summary>
        public T GetValue<T>(string key)
        {
            var value = this[key];
            if (value == null)
                return default;
            if (value is T typed)
                return typed;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
                return (T)(value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, value));
            return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware, INavigatingAware
    {
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationResult
    {
        bool Success { get; }

        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string uri);

        Task<INavigationResult> NavigateAsync(string uri, INavigationParameters parameters);

        Task<INavigationResult> GoBackAsync();

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }

#pragma warning disable CS0618 // MasterDetailPage is what the app uses
    /// <summary>
    /// Navigates from its page (the one whose view model it was given to) or, for the app-level
    /// service (no page), from the page currently shown. Runs on the calling thread.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        readonly UnityContainerExtension _container;
        readonly Page _page;

        internal PageNavigationService(UnityContainerExtension container, Page page)
        {
            _container = container;
            _page = page;
        }

        public Task<INavigationResult> NavigateAsync(string uri) => NavigateAsync(uri, null);

        public Task<INavigationResult> NavigateAsync(string uri, INavigationParameters parameters) =>
            Run(() => Navigate(uri, parameters ?? new NavigationParameters()));

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters) =>
            Run(() => GoBack(parameters ?? new NavigationParameters()));

        static async Task<INavigationResult> Run(Func<Task> navigation)
        {
            try
            {
                await navigation();
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine($"Navigation failed: {e}");
                return new NavigationResult { Success = false, Exception = e };
            }
        }

        async Task Navigate(string uri, INavigationParameters parameters)
        {
            var app = Application.Current;
            // Each segment is taken whole as a page name: Prism splits off a query string such as
            // ?id=3 into parameters, but here that segment names no registered page and the
            // navigation fails.
            var names = (uri ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => n.Trim()).Where(n => n.Length > 0).ToList();
            if (names.Count == 0)
                throw new ArgumentException($"Nothing to navigate to in '{uri}'.", nameof(uri));

            var from = app.MainPage == null ? null : CurrentPage(app.MainPage);
            var anchor = _page ?? from;
            var pages = names.Select(_container.CreatePage).ToList();
            foreach (var page in pages)
                Call<INavigatingAware>(page, a => a.OnNavigatingTo(parameters));

            var removed = new List<IDestructible>();
            MasterDetailPage holder;
            NavigationPage stack;
            if (uri.TrimStart().StartsWith("/") || pages[0] is MasterDetailPage || anchor == null)
            {
                // Absolute: the new chain replaces the whole app.
                await Chain(pages[0], pages.Skip(1));
                if (app.MainPage != null)
                    removed.AddRange(Destructibles(app.MainPage));
                app.MainPage = pages[0];
            }
            else if (pages[0] is NavigationPage && (holder = Ancestor<MasterDetailPage>(anchor)) != null)
            {
                // "NavigationPage/X" from inside a MasterDetailPage: a new Detail, master closed.
                await Chain(pages[0], pages.Skip(1));
                if (holder.Detail != null)
                    removed.AddRange(Destructibles(holder.Detail));
                holder.Detail = pages[0];
                holder.IsPresented = false;
            }
            else if (!(pages[0] is NavigationPage) && (stack = NearestNavigationPage(anchor)) != null)
            {
                // "X": pushed onto the nearest NavigationPage.
                await Chain(stack, pages);
            }
            else
            {
                // A relative name from a page outside any NavigationPage replaces MainPage here,
                // where Prism pushes the page modally.
                await Chain(pages[0], pages.Skip(1));
                if (app.MainPage != null)
                    removed.AddRange(Destructibles(app.MainPage));
                app.MainPage = pages[0];
            }

            // The current page is never asked whether it may be left; Prism first consults
            // IConfirmNavigation on it.
            if (from != null)
                Call<INavigatedAware>(from, a => a.OnNavigatedFrom(parameters));
            removed.ForEach(d => d.Destroy());
            // Prism also adds the navigation mode (new or back) under a key of its own; here the
            // parameters are passed on unchanged.
            foreach (var page in pages)
                Call<INavigatedAware>(page, a => a.OnNavigatedTo(parameters));
        }

        async Task GoBack(INavigationParameters parameters)
        {
            var main = Application.Current.MainPage ?? throw new InvalidOperationException("No page is shown.");
            var stack = NearestNavigationPage(_page ?? CurrentPage(main));
            // With no NavigationPage or a one-page stack this throws, which Run turns into a
            // failed result; Prism pops a modal page instead when there is one.
            if (stack == null || stack.Navigation.NavigationStack.Count < 2)
                throw new InvalidOperationException("There is no page to go back to.");
            var popped = stack.CurrentPage;
            var removed = Destructibles(popped);
            await stack.PopAsync(false);
            Call<INavigatedAware>(popped, a => a.OnNavigatedFrom(parameters));
            removed.ForEach(d => d.Destroy());
            Call<INavigatedAware>(stack.CurrentPage, a => a.OnNavigatedTo(parameters));
        }

        /// <summary>Puts each page into the one before: Detail of a MasterDetailPage, pushed on a NavigationPage.</summary>
        static async Task Chain(Page holder, IEnumerable<Page> pages)
        {
            foreach (var page in pages)
            {
                // Pushes without animation, and GoBack pops without it, where Prism animates by
                // default.
                if (holder is MasterDetailPage masterDetail)
                    masterDetail.Detail = page;
                else if (holder is NavigationPage navigation)
                    await navigation.PushAsync(page, false);
                else
                    throw new InvalidOperationException($"Cannot navigate from {holder.GetType().Name} to {page.GetType().Name}.");
                if (page is MasterDetailPage || page is NavigationPage)
                    holder = page;
            }
        }

        /// <summary>The page shown inside a page: through Detail, the top of a NavigationPage, the selected tab.</summary>
        public static Page CurrentPage(Page page)
        {
            while (true)
            {
                var inner = page is MasterDetailPage masterDetail ? masterDetail.Detail
                    : page is NavigationPage navigation ? navigation.CurrentPage
                    : page is TabbedPage tabbed ? tabbed.CurrentPage
                    : null;
                if (inner == null)
                    return page;
                page = inner;
            }
        }

        static NavigationPage NearestNavigationPage(Page page)
        {
            if (page is MasterDetailPage masterDetail)
                return masterDetail.Detail as NavigationPage;
            return Ancestor<NavigationPage>(page);
        }

        static T Ancestor<T>(Element element) where T : Page
        {
            for (; element != null; element = element.Parent)
            {
                if (element is T found)
                    return found;
            }
            return null;
        }

        /// <summary>The page and every page it holds (master, detail, navigation stack, tabs).</summary>
        static IEnumerable<Page> Tree(Page page) =>
            new[] { page }.Concat(((IElementController)page).LogicalChildren.OfType<Page>().SelectMany(Tree));

        /// <summary>
        /// Calls the page and its own view model where they implement T, each once (a BindingContext
        /// inherited from the parent, as a NavigationPage's, belongs to the parent).
        /// </summary>
        static void Call<T>(Page page, Action<T> action) where T : class
        {
            if (page is T pageAware)
                action(pageAware);
            var model = page.BindingContext;
            if (model is T modelAware && !ReferenceEquals(model, page)
                && !(page.Parent is BindableObject parent && ReferenceEquals(parent.BindingContext, model)))
                action(modelAware);
        }

        /// <summary>What a removed page tree destroys: each page and its own view model, once each.
        /// Taken before the tree is detached, while inherited BindingContexts can still be told apart.</summary>
        static List<IDestructible> Destructibles(Page page)
        {
            var found = new List<IDestructible>();
            foreach (var p in Tree(page))
                Call<IDestructible>(p, d => { if (!found.Any(f => ReferenceEquals(f, d))) found.Add(d); });
            return found;
        }
    }
#pragma warning restore CS0618
}
