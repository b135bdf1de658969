// Stand-in for the phone itself: starts the app, shows its current page as text and plays the user's taps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DeviceStandIn;
using Prism;
using Prism.Navigation;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Victoria.DelegateApp.Portable;
using Victoria.DelegateApp.Portable.Infrastructure.Interfaces;
using Victoria.DelegateApp.Portable.Models.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Handset
    {
        static readonly MainThread Main = new MainThread();
        readonly List<string> _log = new List<string>();
        AlertArguments _alert;
        ActionSheetArguments _sheet;

        public App App { get; private set; }

        /// <summary>
        /// A phone whose storage is <paramref name="storageFolder"/> (kept across <c>restart</c>), talking to <paramref name="server"/>.
        /// </summary>
        public Handset(string storageFolder, string server)
        {
            if (CultureInfo.CurrentUICulture.Name.Length == 0)
            {
                // A phone always has a named language: a Belgian phone set to English stands for this machine's none.
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-BE");
            }
            Device.PlatformServices = new PlatformServices(Main, storageFolder);
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Places.Load();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.RegisterSingleton<IEventTracker>(new EventLog(Path.Combine(storageFolder, "events.log")));
            PhoneScreen.AppAssembly = typeof(App).Assembly;
            PhoneScreen.AppDataDirectory = storageFolder;
            AppConfig.ServerBase = server;
            PhoneScreen.Shown += line => _log.Add(line);
        }

        /// <summary>
        /// Starts the app (again, on the same storage, for <c>restart</c>); returns the start page's screen, then the one it goes on to.
        /// </summary>
        public string Start()
        {
            // A new start is a new process on a phone: the former app's subscriptions end with it.
            var clear = typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            clear.Invoke(clear.IsStatic ? null : MessagingCenter.Instance, null);
            // A real platform answers these alert and sheet messages with a dialog; here they are
            // held until an answer, tap or back settles them.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => _alert = a);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => _sheet = a);
            // The messaging subscribers, the pending sheet and the loading overlay are reset, but
            // other static state, such as the DependencyService registrations made in the
            // constructor, outlives the restart, unlike a new process on a device.
            PhoneScreen.AppStopped();
            _alert = null;
            _sheet = null;
            string first = null;
            Main.RunUntilIdle(() =>
            {
                App = new App();
                first = Screen();
            });
            return first + Settle();
        }

        /// <summary>
        /// Runs one command line and returns the screen once the app is idle.
        /// </summary>
        public string Do(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            string error = null;
            Main.RunUntilIdle(() => error = Run(parts[0].ToLowerInvariant(), arg));
            return (error == null ? "" : "! " + error + "\n") + Settle();
        }

        string Run(string command, string arg)
        {
            switch (command)
            {
                case "tap": return Tap(arg);
                case "answer": return Answer(arg) ? null : "no such answer: " + arg;
                case "type":
                    // A placeholder may hold spaces ("Mot de passe"): the longest one the line starts with names the field.
                    var named = Visible().OfType<InputView>().Select(i => i.Placeholder)
                        .Where(p => !string.IsNullOrEmpty(p) && arg.StartsWith(p + " ", StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(p => p.Length).FirstOrDefault();
                    var field = named != null ? new[] { named, arg.Substring(named.Length + 1) } : arg.Split(' ', 2);
                    return Type(field[0], field.Length > 1 ? field[1] : "");
                case "refresh":
                    var pull = Visible().OfType<SfPullToRefresh>().FirstOrDefault();
                    if (pull == null) return "nothing to refresh";
                    pull.Refresh();
                    return null;
                case "more":
                    var list = Visible().OfType<SfListView>().FirstOrDefault(l => l.LoadMoreCommand != null);
                    if (list == null) return "nothing to load";
                    list.LoadMore();
                    return null;
                case "back":
                    if (_alert != null || _sheet != null || PhoneScreen.PendingSheet != null) return Answer(null) ? null : null;
                    PrismApplicationBase.Current.Container.Resolve<INavigationService>().GoBackAsync();
                    return null;
                case "menu":
                    if (!(App.MainPage is MasterDetailPage md)) return "no menu here";
                    md.IsPresented = !md.IsPresented;
                    return null;
                case "photo":
                    PhoneScreen.NextPhotoPath = arg;
                    return null;
                case "offline":
                case "online":
                    PhoneScreen.SetOnline(command == "online");
                    return null;
                default:
                    return "unknown command: " + command;
            }
        }

        /// <summary>
        /// Lets pending alerts reach the screen, then prints it.
        /// </summary>
        string Settle()
        {
            while (EnablePages()) Main.RunUntilIdle();
            return Screen();
        }

        #region Pages

        Page CurrentPage()
        {
            var modal = App.MainPage?.Navigation.ModalStack.LastOrDefault();
            Page page = modal ?? App.MainPage;
            while (true)
            {
                switch (page)
                {
                    case MasterDetailPage md: page = md.IsPresented ? md.Master : md.Detail; break;
                    case NavigationPage np: page = np.CurrentPage; break;
                    case TabbedPage tp: page = tp.CurrentPage; break;
                    default: return page;
                }
            }
        }

        /// <summary>
        /// A platform renderer would mark each page as shown; alerts of a page wait for it. True when a page was newly marked.
        /// </summary>
        bool EnablePages()
        {
            var changed = false;
            void Enable(Page page)
            {
                if (page == null) return;
                if (!page.IsPlatformEnabled)
                {
                    page.IsPlatformEnabled = true;
                    changed = true;
                }
                switch (page)
                {
                    case MasterDetailPage md: Enable(md.Master); Enable(md.Detail); break;
                    case NavigationPage np: foreach (var p in np.Navigation.NavigationStack) Enable(p); break;
                    case TabbedPage tp: foreach (var p in tp.Children) Enable(p); break;
                }
            }
            Enable(App.MainPage);
            foreach (var p in App.MainPage?.Navigation.ModalStack ?? new List<Page>()) Enable(p);
            return changed;
        }

        /// <summary>
        /// The visible elements of the current page, in visual-tree order.
        /// </summary>
        IEnumerable<Element> Visible()
        {
            var page = CurrentPage();
            // Every element on a visible branch counts as shown, even one scrolled out of view or
            // covered by another, which a real screen would not show.
            return page == null ? Enumerable.Empty<Element>() : Walk(page);
        }

        static IEnumerable<Element> Walk(Element element)
        {
            if (element is VisualElement v && !v.IsVisible) yield break;
            yield return element;
            var children = element is ListView list ? Rows(list) : ((IElementController)element).LogicalChildren.ToList();
            foreach (var child in children)
            {
                foreach (var e in Walk(child)) yield return e;
            }
        }

        /// <summary>
        /// A list's rows, as its platform renderer would make them from the item template.
        /// </summary>
        static List<Element> Rows(ListView list)
        {
            var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (!(list.GetValue(RowsProperty) is List<Element> rows) || rows.Count != items.Count
                || rows.Where((r, i) => r.BindingContext != items[i]).Any())
            {
                // A row is built for every item at once and reused until the items change, whereas
                // a platform renderer builds cells only for the rows in view as the list scrolls.
                rows = items.Select(item =>
                {
                    var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                    var content = template?.CreateContent();
                    Element row = content is ViewCell cell ? cell.View : content as Element ?? new Label { Text = item?.ToString() };
                    row.BindingContext = item;
                    row.Parent = list;
                    return row;
                }).ToList();
                list.SetValue(RowsProperty, rows);
            }
            return rows;
        }

        static readonly BindableProperty RowsProperty = BindableProperty.CreateAttached("Rows", typeof(List<Element>), typeof(Handset), null);

        #endregion

        #region Screen

        /// <summary>
        /// The current page as text: title, every visible text, toolbar items, alerts, sheets and what the device showed.
        /// </summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            var page = CurrentPage();
            sb.AppendLine($"=== {(string.IsNullOrEmpty(page?.Title) ? page?.GetType().Name : page.Title)} ===");
            foreach (var e in Visible())
            {
                var text = Display(e);
                if (!string.IsNullOrWhiteSpace(text)) sb.AppendLine(text);
            }
            if (page != null && page.ToolbarItems.Count > 0)
                sb.AppendLine("toolbar: " + string.Join(" ", page.ToolbarItems.Select(t => $"[{t.Text ?? FileName(t.IconImageSource)}]" + (t.IsEnabled ? "" : " (disabled)"))));
            if (_alert != null)
                sb.AppendLine($"alert: {_alert.Title} | {_alert.Message} | " + string.Join(" ", new[] { _alert.Accept, _alert.Cancel }.Where(b => b != null).Select(b => $"[{b}]")));
            if (_sheet != null)
                sb.AppendLine($"sheet: {_sheet.Title} | " + string.Join(" ", _sheet.Buttons.Append(_sheet.Destruction).Append(_sheet.Cancel).Where(b => b != null).Select(b => $"[{b}]")));
            if (PhoneScreen.PendingSheet != null)
                sb.AppendLine($"sheet: {PhoneScreen.PendingSheet.Title} | " + string.Join(" ", PhoneScreen.PendingSheetButtons.Select(b => $"[{b}]")));
            foreach (var line in _log) sb.AppendLine("> " + line);
            _log.Clear();
            return sb.ToString();
        }

        static string Display(Element e)
        {
            switch (e)
            {
                case Label l: return l.FormattedText?.ToString() ?? l.Text;
                case Button b: return $"[{(string.IsNullOrEmpty(b.Text) ? FileName(b.ImageSource) : b.Text)}]" + (b.IsEnabled ? "" : " (disabled)");
                case ImageButton ib: return $"[{FileName(ib.Source)}]" + (ib.IsEnabled ? "" : " (disabled)");
                case SearchBar s: return $"{s.Placeholder}: {s.Text}";
                case Entry en: return $"{en.Placeholder ?? en.AutomationId}: {(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}";
                case Editor ed: return $"{ed.Placeholder ?? ed.AutomationId}: {ed.Text}";
                case Switch sw: return sw.IsToggled ? "(on)" : "(off)";
                case CheckBox cb: return cb.IsChecked ? "[x]" : "[ ]";
                case Picker p: return $"{p.Title}: {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : null)}";
                case ActivityIndicator a: return a.IsRunning ? "(busy)" : null;
                case Image i when i.Source is StreamImageSource: return "(image from the device)";
                case Image i when i.Source is UriImageSource || (FileName(i.Source)?.Contains('/') ?? false): return $"(image {FileName(i.Source)})";
                default: return null;
            }
        }

        static string FileName(ImageSource source) => source switch
        {
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            _ => null
        };

        #endregion

        #region Commands

        string Tap(string text)
        {
            if (Answer(text)) return null;
            var page = CurrentPage();
            var tool = page?.ToolbarItems.FirstOrDefault(t => Matches(t.Text ?? FileName(t.IconImageSource), text, true));
            var element = Find(text);
            if (element == null && tool != null)
            {
                if (!tool.IsEnabled) return "disabled: " + text;
                ((IMenuItemController)tool).Activate();
                return null;
            }
            if (element == null) return "nothing shows " + text;
            return Activate(element);
        }

        Element Find(string text)
        {
            var shown = Visible().Select(e => (e, text: Bare(e))).Where(x => !string.IsNullOrEmpty(x.text)).ToList();
            // A tap finds its target by text, not by position: the first element in tree order
            // whose text equals the argument wins, and only if none does, the first whose text
            // contains it.
            return shown.FirstOrDefault(x => Matches(x.text, text, true)).e
                ?? shown.FirstOrDefault(x => Matches(x.text, text, false)).e;
        }

        static string Bare(Element e) => e switch
        {
            Button b => string.IsNullOrEmpty(b.Text) ? FileName(b.ImageSource) : b.Text,
            ImageButton ib => FileName(ib.Source),
            Label l => l.FormattedText?.ToString() ?? l.Text,
            Image i => FileName(i.Source),
            _ => null
        };

        static bool Matches(string shown, string text, bool exact) =>
            shown != null && (exact ? string.Equals(shown.Trim(), text, StringComparison.OrdinalIgnoreCase)
                                    : shown.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);

        static string Activate(Element element)
        {
            if (element is VisualElement ve && !IsEnabled(ve)) return "disabled: " + Bare(element);
            switch (element)
            {
                // Only Clicked fires; the Pressed and Released events a real touch raises on a
                // Button are not raised here.
                case Button b: b.SendClicked(); return null;
                case ImageButton ib: ((IButtonController)ib).SendClicked(); return null;
            }
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is View view)
                {
                    var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        // The first tap recognizer fires on a single tap whatever its
                        // NumberOfTapsRequired, whereas on a device a recognizer needing two taps
                        // ignores one.
                        tap.SendTapped(view);
                        return null;
                    }
                    // Tapping a label beside a switch or check box flips it here, though on a
                    // device such a label takes no taps of its own.
                    if (view.Parent is Layout<View> layout && layout.Children.FirstOrDefault(c => c is Switch || c is CheckBox) is View toggle && e == element)
                    {
                        if (toggle is Switch sw) sw.IsToggled = !sw.IsToggled;
                        if (toggle is CheckBox cb) cb.IsChecked = !cb.IsChecked;
                        return null;
                    }
                    // A label in one cell of a grid row whose other cell holds the switch.
                    if (e == element && view.Parent is Layout<View> cell && cell.Parent is Grid grid
                        && grid.Children.Where(c => c != cell && Grid.GetRow(c) == Grid.GetRow(cell))
                               .SelectMany(c => c is Layout<View> l ? l.Children : new List<View> { c }).FirstOrDefault(c => c is Switch) is Switch rowSwitch)
                    {
                        rowSwitch.IsToggled = !rowSwitch.IsToggled;
                        return null;
                    }
                }
                if (e.Parent is Element holder && holder.Parent is SfListView list && e is View item)
                {
                    list.TapItem(item.BindingContext);
                    return null;
                }
                if (e.Parent is ListView rows && e is View row)
                {
                    var index = rows.ItemsSource.Cast<object>().ToList().IndexOf(row.BindingContext);
                    rows.NotifyRowTapped(index, null);
                    return null;
                }
                if (e.Parent is SfListView directList && e is View directItem)
                {
                    directList.TapItem(directItem.BindingContext);
                    return null;
                }
            }
            return "nothing happens on " + Bare(element);
        }

        static bool IsEnabled(VisualElement element)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement v && !v.IsEnabled) return false;
            }
            return true;
        }

        string Type(string field, string text)
        {
            var page = CurrentPage();
            var input = Visible().OfType<InputView>().FirstOrDefault(i =>
                string.Equals(i.AutomationId, field, StringComparison.OrdinalIgnoreCase)
                || string.Equals(i.Placeholder, field, StringComparison.OrdinalIgnoreCase)
                || (page is Page p && p.FindByName(field) == i));
            // A picker, by its title (of one word or more): the item showing the rest of the line is chosen.
            var line = field + " " + text;
            var picker = Visible().OfType<Picker>().Where(x => input == null && !string.IsNullOrEmpty(x.Title) && line.StartsWith(x.Title + " ", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.Title.Length).FirstOrDefault();
            if (picker != null)
            {
                var choice = line.Substring(picker.Title.Length + 1).Trim();
                var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(t => Matches(t, choice, true)));
                if (index < 0) return "no choice " + choice;
                picker.SelectedIndex = index;
                return null;
            }
            if (input == null) return "no field " + field;
            // The text is set in one step, so TextChanged fires once, not once per keystroke as
            // typing on a device keyboard would raise it.
            input.Text = text;
            // A search bar's search runs right after typing, as if its search key were pressed; an
            // Entry gets no Completed.
            if (input is SearchBar search) ((ISearchBarController)search).OnSearchButtonPressed();
            return null;
        }

        /// <summary>
        /// Answers the pending alert or sheet with the button showing <paramref name="text"/>; null cancels it.
        /// </summary>
        bool Answer(string text)
        {
            if (_alert != null)
            {
                var accept = text != null && Matches(_alert.Accept, text, true);
                if (!accept && text != null && !Matches(_alert.Cancel, text, true)) return false;
                var alert = _alert;
                _alert = null;
                alert.SetResult(accept);
                return true;
            }
            if (_sheet != null)
            {
                var choice = text == null ? _sheet.Cancel : _sheet.Buttons.Append(_sheet.Destruction).Append(_sheet.Cancel).FirstOrDefault(b => Matches(b, text, true));
                if (choice == null && text != null) return false;
                var sheet = _sheet;
                _sheet = null;
                sheet.SetResult(choice);
                return true;
            }
            if (PhoneScreen.PendingSheet != null)
            {
                return PhoneScreen.Choose(text);
            }
            return false;
        }

        #endregion
    }

    /// <summary>
    /// The analytics tracker the app's view models get from DependencyService: one line an event in the device's log file.
    /// </summary>
    class EventLog : IEventTracker
    {
        readonly string _path;

        public EventLog(string path) { _path = path; }

        void Write(string line)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.AppendAllText(_path, $"{DateTime.Now:s} {line}{Environment.NewLine}");
        }

        public void SetScreenName(string screenName) => Write("screen " + screenName);

        public void SetUserId(string userId, string context) => Write($"user {userId} ({context})");

        public void SendEvent(string eventName, Dictionary<string, string> properties) =>
            Write(eventName + " " + string.Join(", ", properties?.Select(p => $"{p.Key}={p.Value}") ?? Enumerable.Empty<string>()));

        public void SendEvent(string eventName, string propertyName, string propertyValue) =>
            Write($"{eventName} {propertyName}={propertyValue}");
    }
}
