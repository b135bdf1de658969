// Stand-in for Syncfusion's list view (Syncfusion.ListView.XForms.SfListView), written from the app's XAML and calls.
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Syncfusion.DataSource;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }

    public enum Orientation { Vertical, Horizontal }

    public enum TouchGesture { Tap, DoubleTap, Hold }

    public enum AutoFitMode { None, Height, DynamicHeight }

    public enum LoadMoreOption { None, Manual, Auto, AutoOnScroll }

    public enum LoadMorePosition { Top, Bottom }

    public enum ItemType { Record, GroupHeader, LoadMore }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData, ItemType itemType)
        {
            ItemData = itemData;
            ItemType = itemType;
        }

        public object ItemData { get; }

        public ItemType ItemType { get; }
    }

    /// <summary>How the items are laid out; held only (the console shows items in order).</summary>
    public abstract class LayoutBase : BindableObject
    {
    }

    public class GridLayout : LayoutBase
    {
        public static readonly BindableProperty SpanCountProperty =
            BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(GridLayout), 2);

        public int SpanCount
        {
            get => (int)GetValue(SpanCountProperty);
            set => SetValue(SpanCountProperty, value);
        }
    }

    /// <summary>The view made for one item (or group header) of an SfListView; a tap on anything inside it is a tap on the item.</summary>
    public class ListViewItem : ContentView
    {
        internal ListViewItem(SfListView listView, object itemData, ItemType itemType)
        {
            ListView = listView;
            ItemData = itemData;
            ItemType = itemType;
        }

        public SfListView ListView { get; }

        public object ItemData { get; }

        public ItemType ItemType { get; }

        /// <summary>Taps this item, as a finger on the list would.</summary>
        public void Tap() => ListView.TapItem(ItemData);
    }

    /// <summary>
    /// A list that makes one view per item of ItemsSource from ItemTemplate, grouped by DataSource.GroupDescriptors
    /// under views made from GroupHeaderTemplate. It regenerates when the source, the templates or the grouping change.
    /// </summary>
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfListView), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: OnDisplayChanged);

        public static readonly BindableProperty GroupHeaderTemplateProperty =
            BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: OnDisplayChanged);

        public static readonly BindableProperty RightSwipeTemplateProperty =
            BindableProperty.Create(nameof(RightSwipeTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: OnDisplayChanged);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay);

        public static readonly BindableProperty SelectionBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default);

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SfListView), null);

        public static readonly BindableProperty TapCommandParameterProperty =
            BindableProperty.Create(nameof(TapCommandParameter), typeof(object), typeof(SfListView), null);

        public static readonly BindableProperty LoadMoreCommandProperty =
            BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(SfListView), null, propertyChanged: OnLoadMoreCommandChanged);

        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfListView), false, propertyChanged: (b, o, n) => ((SfListView)b).UpdateLoadMoreButton());

        readonly StackLayout host;
        readonly Button loadMoreButton;
        readonly Dictionary<object, ListViewItem> recordViews = new Dictionary<object, ListViewItem>(ReferenceComparer.Instance);
        readonly HashSet<object> collapsedKeys = new HashSet<object>();
        readonly Syncfusion.StandIn.MainThreadRefresh regenerator;
        INotifyCollectionChanged observedSource;
        Orientation orientation;
        LoadMoreOption loadMoreOption;
        LoadMorePosition loadMorePosition = LoadMorePosition.Bottom;
        bool allowSwiping;

        public SfListView()
        {
            regenerator = new Syncfusion.StandIn.MainThreadRefresh(Regenerate);
            host = new StackLayout { Spacing = 0 };
            loadMoreButton = new Button { Text = "Load More", IsVisible = false };
            loadMoreButton.Clicked += (s, e) => LoadMore();
            DataSource = new global::Syncfusion.DataSource.DataSource();
            DataSource.Changed += (s, e) => RequestRegenerate();
            SelectedItems = new ObservableCollection<object>();
            Content = host;
        }

        #region Bindable properties

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        /// <summary>Actions revealed by a swipe; with AllowSwiping the console shows them under each item, as if swiped open.</summary>
        public DataTemplate RightSwipeTemplate
        {
            get => (DataTemplate)GetValue(RightSwipeTemplateProperty);
            set => SetValue(RightSwipeTemplateProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// In this stub the colour is only held and never painted on the selected item, whereas
        /// Syncfusion's list draws selected items with this background.
        /// </summary>
        public Color SelectionBackgroundColor
        {
            get => (Color)GetValue(SelectionBackgroundColorProperty);
            set => SetValue(SelectionBackgroundColorProperty, value);
        }

        /// <summary>Run on a tap on an item, with TapCommandParameter or else the ItemTappedEventArgs.</summary>
        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        public object TapCommandParameter
        {
            get => GetValue(TapCommandParameterProperty);
            set => SetValue(TapCommandParameterProperty, value);
        }

        public ICommand LoadMoreCommand
        {
            get => (ICommand)GetValue(LoadMoreCommandProperty);
            set => SetValue(LoadMoreCommandProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        #endregion

        #region Plain properties

        public global::Syncfusion.DataSource.DataSource DataSource { get; }

        public ObservableCollection<object> SelectedItems { get; }

        public Orientation Orientation
        {
            get => orientation;
            set
            {
                orientation = value;
                host.Orientation = value == Orientation.Horizontal ? StackOrientation.Horizontal : StackOrientation.Vertical;
            }
        }

        public LoadMoreOption LoadMoreOption
        {
            get => loadMoreOption;
            set { loadMoreOption = value; RequestRegenerate(); }
        }

        public LoadMorePosition LoadMorePosition
        {
            get => loadMorePosition;
            set { loadMorePosition = value; RequestRegenerate(); }
        }

        public bool AllowSwiping
        {
            get => allowSwiping;
            set { allowSwiping = value; recordViews.Clear(); RequestRegenerate(); }
        }

        /// <summary>
        /// SwipeOffset, IsStickyGroupHeader, AutoFitMode, ItemSize and ItemSpacing are only held in
        /// this stub, so rows take their content's natural height with no spacing and group headers
        /// scroll away; Syncfusion's list uses them to size, space and pin its rows and headers.
        /// </summary>
        public double SwipeOffset { get; set; }

        public bool IsStickyGroupHeader { get; set; }

        public bool AllowGroupExpandCollapse { get; set; }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        /// <summary>
        /// Only a tap selects here, because TapItem is the only gesture this stub offers and it
        /// selects just when this is Tap; with DoubleTap or Hold no item is ever selected, whereas
        /// Syncfusion's list selects on that gesture.
        /// </summary>
        public TouchGesture SelectionGesture { get; set; } = TouchGesture.Tap;

        public AutoFitMode AutoFitMode { get; set; }

        public double ItemSize { get; set; } = 40;

        public Thickness ItemSpacing { get; set; }

        public LayoutBase LayoutManager { get; set; }

        #endregion

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        /// <summary>
        /// A tap on an item (or on a group header): raises ItemTapped, selects the item and runs TapCommand.
        /// The tapped item becomes SelectedItem whatever SelectionMode says, as the app's tab-like lists
        /// (SelectionMode None, SelectionGesture Tap, SelectedItem bound) rely on it; SelectionMode governs SelectedItems.
        /// A group header tap expands or collapses the group when AllowGroupExpandCollapse.
        /// </summary>
        public void TapItem(object item)
        {
            if (item is GroupResult group)
            {
                if (AllowGroupExpandCollapse)
                {
                    var key = group.Key ?? string.Empty;
                    if (!collapsedKeys.Remove(key))
                    {
                        collapsedKeys.Add(key);
                    }
                    RequestRegenerate();
                }
                ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, ItemType.GroupHeader));
                return;
            }

            var args = new ItemTappedEventArgs(item, ItemType.Record);
            ItemTapped?.Invoke(this, args);

            if (SelectionGesture == TouchGesture.Tap)
            {
                Select(item);
            }

            var command = TapCommand;
            var parameter = TapCommandParameter ?? args;
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        /// <summary>The user asks for more items (the "Load More" button): runs LoadMoreCommand if it can execute.</summary>
        public void LoadMore()
        {
            var command = LoadMoreCommand;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        /// <summary>The items shown, in display order (collapsed groups excluded).</summary>
        public IList<object> DisplayedItems => host.Children.OfType<ListViewItem>()
            .Where(v => v.ItemType == ItemType.Record).Select(v => v.ItemData).ToList();

        void Select(object item)
        {
            switch (SelectionMode)
            {
                case SelectionMode.None:
                    break;
                case SelectionMode.Single:
                    SelectedItems.Clear();
                    SelectedItems.Add(item);
                    break;
                case SelectionMode.SingleDeselect:
                    if (SelectedItems.Contains(item))
                    {
                        SelectedItems.Clear();
                        SelectedItem = null;
                        return;
                    }
                    SelectedItems.Clear();
                    SelectedItems.Add(item);
                    break;
                case SelectionMode.Multiple:
                    if (!SelectedItems.Remove(item))
                    {
                        SelectedItems.Add(item);
                    }
                    break;
            }
            SelectedItem = item;
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            if (list.observedSource != null)
            {
                list.observedSource.CollectionChanged -= list.OnSourceCollectionChanged;
                list.observedSource = null;
            }
            if (newValue is INotifyCollectionChanged observable)
            {
                list.observedSource = observable;
                observable.CollectionChanged += list.OnSourceCollectionChanged;
            }
            list.RequestRegenerate();
        }

        static void OnDisplayChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            list.recordViews.Clear();
            list.RequestRegenerate();
        }

        static void OnLoadMoreCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            if (oldValue is ICommand oldCommand)
            {
                oldCommand.CanExecuteChanged -= list.OnLoadMoreCanExecuteChanged;
            }
            if (newValue is ICommand newCommand)
            {
                newCommand.CanExecuteChanged += list.OnLoadMoreCanExecuteChanged;
            }
            list.RequestRegenerate();
        }

        void OnLoadMoreCanExecuteChanged(object sender, EventArgs e) => OnMainThread(UpdateLoadMoreButton);

        INotifyPropertyChanged observedContext;

        /// <summary>The list asks LoadMoreCommand.CanExecute again whenever its binding context announces a change (e.g. CanLoadMore, IsConnected).</summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (observedContext != null)
            {
                observedContext.PropertyChanged -= OnContextPropertyChanged;
            }
            observedContext = BindingContext as INotifyPropertyChanged;
            if (observedContext != null)
            {
                observedContext.PropertyChanged += OnContextPropertyChanged;
            }
        }

        void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e) => OnMainThread(UpdateLoadMoreButton);

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => RequestRegenerate();

        void UpdateLoadMoreButton()
        {
            var command = LoadMoreCommand;
            // While IsBusy this stub just hides the button, whereas Syncfusion's list shows a busy
            // indicator in the load-more area.
            loadMoreButton.IsVisible = LoadMoreOption == LoadMoreOption.Manual && !IsBusy
                && command != null && command.CanExecute(null) && recordViews.Count > 0;
        }

        /// <summary>Regenerates now on the main thread; from another thread, once, on the main thread.</summary>
        void RequestRegenerate() => regenerator.Request();

        /// <summary>
        /// Every item gets a view at once in a plain StackLayout, with no virtualization, whereas
        /// Syncfusion's list creates and reuses views only for the rows in sight.
        /// </summary>
        void Regenerate()
        {
            List<object> items;
            try
            {
                items = (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            }
            catch (InvalidOperationException)
            {
                // The source changed on another thread while being read: that change asks again.
                return;
            }
            var views = new List<View>();
            var kept = new HashSet<object>(ReferenceComparer.Instance);

            if (DataSource.GroupDescriptors.Count > 0)
            {
                foreach (var group in DataSource.Group(items, collapsedKeys))
                {
                    views.Add(CreateItemView(GroupHeaderTemplate, group, ItemType.GroupHeader, false));
                    if (group.IsExpanded)
                    {
                        foreach (var item in group.Items)
                        {
                            views.Add(GetRecordView(item));
                            kept.Add(item);
                        }
                    }
                }
            }
            else
            {
                foreach (var item in items)
                {
                    views.Add(GetRecordView(item));
                    kept.Add(item);
                }
            }

            foreach (var gone in recordViews.Keys.Where(k => !kept.Contains(k)).ToList())
            {
                recordViews.Remove(gone);
            }

            // Only Manual adds the Load More button here, and with Auto or AutoOnScroll
            // LoadMoreCommand is never run by this stub, whereas Syncfusion's list runs it by
            // itself when scrolled to the end.
            if (LoadMoreOption == LoadMoreOption.Manual)
            {
                if (LoadMorePosition == LoadMorePosition.Top)
                {
                    views.Insert(0, loadMoreButton);
                }
                else
                {
                    views.Add(loadMoreButton);
                }
            }
            UpdateLoadMoreButton();

            if (views.SequenceEqual(host.Children))
            {
                return;
            }
            host.Children.Clear();
            foreach (var view in views)
            {
                host.Children.Add(view);
            }
        }

        ListViewItem GetRecordView(object item)
        {
            if (item != null && recordViews.TryGetValue(item, out var view))
            {
                return view;
            }
            view = CreateItemView(ItemTemplate, item, ItemType.Record, AllowSwiping);
            if (item != null)
            {
                recordViews[item] = view;
            }
            return view;
        }

        ListViewItem CreateItemView(DataTemplate template, object item, ItemType type, bool withSwipe)
        {
            var itemView = new ListViewItem(this, item, type);
            var content = CreateContent(template, item);
            if (withSwipe && RightSwipeTemplate != null)
            {
                var swipe = CreateContent(RightSwipeTemplate, item);
                var row = new StackLayout { Spacing = 0 };
                if (content != null)
                {
                    row.Children.Add(content);
                }
                if (swipe != null)
                {
                    row.Children.Add(swipe);
                }
                content = row;
            }
            itemView.Content = content ?? new Label { Text = item?.ToString() };
            itemView.BindingContext = item;
            return itemView;
        }

        View CreateContent(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, this);
            }
            var content = template?.CreateContent();
            if (content is ViewCell cell)
            {
                var view = cell.View;
                cell.View = null;
                return view;
            }
            return content as View;
        }

        static bool IsInvokeRequired()
        {
            try
            {
                return Device.IsInvokeRequired;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        static void OnMainThread(Action action)
        {
            if (IsInvokeRequired())
            {
                Device.BeginInvokeOnMainThread(action);
            }
            else
            {
                action();
            }
        }

        sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
