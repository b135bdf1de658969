// Stand-in for Syncfusion's tab view (Syncfusion.XForms.TabView), written from the app's XAML and calls.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public enum TabDisplayMode { Text, Image, ImageWithText, NoHeader }

    public enum SelectionIndicatorPosition { Top, Bottom, Fill }

    public class TabItemTappedEventArgs : EventArgs
    {
        public TabItemTappedEventArgs(SfTabItem tabItem)
        {
            TabItem = tabItem;
        }

        public SfTabItem TabItem { get; }

        /// <summary>Set by a handler to keep the current tab.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>The look of the selected tab's marker (an Element so that its colour can be a dynamic resource).</summary>
    public class SelectionIndicatorSettings : Element
    {
        /// <summary>
        /// This stub only holds the indicator settings and draws no marker, whereas Syncfusion's
        /// tab view draws one in this colour, thickness and position on the selected tab.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(SelectionIndicatorSettings), Color.Default);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public SelectionIndicatorPosition Position { get; set; }

        public double StrokeThickness { get; set; }
    }

    /// <summary>One tab: its header title and the content shown while it is selected.</summary>
    public class SfTabItem : View
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SfTabItem), string.Empty,
                propertyChanged: (b, o, n) => ((SfTabItem)b).TabView?.Rebuild());

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(SfTabItem), null,
                propertyChanged: (b, o, n) => ((SfTabItem)b).TabView?.Rebuild());

        public SfTabItem()
        {
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == IsVisibleProperty.PropertyName)
                {
                    TabView?.Rebuild();
                }
            };
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        /// <summary>
        /// TitleFontFamily, TitleFontSize and SelectionColor are never applied to the header
        /// buttons in this stub, whereas Syncfusion's tab view styles each tab's title with them.
        /// </summary>
        public string TitleFontFamily { get; set; }

        public double TitleFontSize { get; set; }

        public Color SelectionColor { get; set; }

        internal SfTabView TabView { get; set; }
    }

    /// <summary>
    /// Shows a header row with a button per visible tab (its title) and, under it, the selected tab's Content.
    /// A tap on a header (TapTab) raises TabItemTapped, then selects the tab unless a handler cancels.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class SfTabView : ContentView
    {
        readonly StackLayout header;
        readonly ContentView body;
        int selectedIndex;
        TabDisplayMode displayMode;
        SelectionIndicatorSettings selectionIndicatorSettings;

        public SfTabView()
        {
            header = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            body = new ContentView();
            Content = new StackLayout { Spacing = 0, Children = { header, body } };
            Items = new ObservableCollection<SfTabItem>();
            Items.CollectionChanged += OnItemsChanged;
        }

        public ObservableCollection<SfTabItem> Items { get; }

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                selectedIndex = value;
                Rebuild();
            }
        }

        public SfTabItem SelectedItem => selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null;

        public TabDisplayMode DisplayMode
        {
            get => displayMode;
            set
            {
                displayMode = value;
                Rebuild();
            }
        }

        /// <summary>
        /// TabHeight and VisibleHeaderCount are only held here, and the header row takes its
        /// buttons' natural size, whereas Syncfusion's tab view sets the header height and how many
        /// tabs share its width from them.
        /// </summary>
        public double TabHeight { get; set; }

        public int VisibleHeaderCount { get; set; }

        public SelectionIndicatorSettings SelectionIndicatorSettings
        {
            get => selectionIndicatorSettings;
            set
            {
                selectionIndicatorSettings = value;
                if (value != null)
                {
                    value.Parent = this;
                }
            }
        }

        public event EventHandler<TabItemTappedEventArgs> TabItemTapped;

        /// <summary>A tap on a tab's header.</summary>
        public void TapTab(SfTabItem item)
        {
            var index = Items.IndexOf(item);
            if (index < 0)
            {
                return;
            }
            var args = new TabItemTappedEventArgs(item);
            TabItemTapped?.Invoke(this, args);
            if (!args.Cancel)
            {
                SelectedIndex = index;
            }
        }

        /// <summary>A tap on the visible tab whose title is <paramref name="title"/>; false when there is none.</summary>
        public bool TapTab(string title)
        {
            var item = Items.FirstOrDefault(i => i.IsVisible && i.Title == title);
            if (item == null)
            {
                return false;
            }
            TapTab(item);
            return true;
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (SfTabItem item in e.OldItems)
                {
                    item.TabView = null;
                    item.Parent = null;
                }
            }
            foreach (var item in Items)
            {
                item.TabView = this;
                item.Parent = this;
            }
            if (selectedIndex >= Items.Count)
            {
                selectedIndex = 0;
            }
            Rebuild();
        }

        internal void Rebuild()
        {
            header.Children.Clear();
            header.IsVisible = DisplayMode != TabDisplayMode.NoHeader;
            foreach (var item in Items.Where(i => i.IsVisible))
            {
                // Each visible tab gets a text-only button whatever DisplayMode is, except
                // NoHeader, which hides the row.
                var button = new Button { Text = item.Title };
                var tapped = item;
                button.Clicked += (s, e) => TapTab(tapped);
                header.Children.Add(button);
            }
            var selected = SelectedItem;
            var content = selected != null && selected.IsVisible ? selected.Content : null;
            if (body.Content != content)
            {
                body.Content = content;
            }
        }
    }
}
