// Stand-in for Syncfusion's calendar (Syncfusion.SfCalendar.XForms), written from the app's XAML and calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public enum SelectionMode { SingleSelection, MultiSelection, RangeSelection }

    public enum InlineViewMode { Inline, Agenda }

    /// <summary>One event shown under its day.</summary>
    public class CalendarInlineEvent
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Subject { get; set; }

        public Color Color { get; set; }
    }

    public class CalendarEventCollection : ObservableCollection<CalendarInlineEvent>
    {
    }

    /// <summary>Given to MonthChangedCommand when the shown month changes: the dates of the month's grid.</summary>
    public class MonthChangedEventArgs : EventArgs
    {
        public MonthChangedEventArgs(DateTime previousValue, DateTime currentValue, IList<DateTime> visibleDates)
        {
            PreviousValue = previousValue;
            CurrentValue = currentValue;
            VisibleDates = visibleDates;
        }

        public DateTime PreviousValue { get; }

        public DateTime CurrentValue { get; }

        public IList<DateTime> VisibleDates { get; }
    }

    /// <summary>The month view's colours (an Element so that they can be dynamic resources).</summary>
    public class MonthViewSettings : Element
    {
        public static readonly BindableProperty DateSelectionColorProperty =
            BindableProperty.Create(nameof(DateSelectionColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public Color DateSelectionColor
        {
            get => (Color)GetValue(DateSelectionColorProperty);
            set => SetValue(DateSelectionColorProperty, value);
        }

        public Color SelectedDayTextColor { get; set; }
    }

    /// <summary>
    /// Shows one month: a header with the month's name (and "&lt;" / "&gt;" buttons to move when ShowNavigationButtons),
    /// then, when ShowInlineEvents, a line per day of that month that has events in DataSource. MonthChangedCommand runs
    /// for the first month shown (once the command is bound) and for every move.
    /// </summary>
    public class SfCalendar : ContentView
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(CalendarEventCollection), typeof(SfCalendar), null, propertyChanged: OnDataSourceChanged);

        public static readonly BindableProperty MonthChangedCommandProperty =
            BindableProperty.Create(nameof(MonthChangedCommand), typeof(ICommand), typeof(SfCalendar), null, propertyChanged: OnMonthChangedCommandChanged);

        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay);

        readonly Label monthLabel;
        readonly Button backwardButton;
        readonly Button forwardButton;
        readonly StackLayout eventsHost;
        DateTime displayDate;
        bool showNavigationButtons;
        bool showInlineEvents;
        bool firstMonthAnnounced;
        readonly Syncfusion.StandIn.MainThreadRefresh refresher;
        CultureInfo locale = CultureInfo.CurrentCulture;
        MonthViewSettings monthViewSettings;

        public SfCalendar()
        {
            refresher = new Syncfusion.StandIn.MainThreadRefresh(Refresh);
            displayDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            monthLabel = new Label();
            backwardButton = new Button { Text = "<", IsVisible = false };
            backwardButton.Clicked += (s, e) => Backward();
            forwardButton = new Button { Text = ">", IsVisible = false };
            forwardButton.Clicked += (s, e) => Forward();
            eventsHost = new StackLayout { Spacing = 0 };
            Content = new StackLayout
            {
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { backwardButton, monthLabel, forwardButton } },
                    eventsHost
                }
            };
            Refresh();
        }

        #region Properties

        public CalendarEventCollection DataSource
        {
            get => (CalendarEventCollection)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        /// <summary>Run with a <see cref="MonthChangedEventArgs"/> when the shown month changes.</summary>
        public ICommand MonthChangedCommand
        {
            get => (ICommand)GetValue(MonthChangedCommandProperty);
            set => SetValue(MonthChangedCommandProperty, value);
        }

        /// <summary>
        /// Never set by this stub, which has no day cells to tap; Syncfusion's calendar updates it,
        /// two-way, when the user selects a date.
        /// </summary>
        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public bool ShowInlineEvents
        {
            get => showInlineEvents;
            set { showInlineEvents = value; Refresh(); }
        }

        public bool ShowNavigationButtons
        {
            get => showNavigationButtons;
            set { showNavigationButtons = value; Refresh(); }
        }

        public CultureInfo Locale
        {
            get => locale;
            set { locale = value ?? CultureInfo.CurrentCulture; Refresh(); }
        }

        /// <summary>No move before the month of MinDate.</summary>
        public DateTime MinDate { get; set; } = DateTime.MinValue;

        public DateTime MaxDate { get; set; } = DateTime.MaxValue;

        public MonthViewSettings MonthViewSettings
        {
            get => monthViewSettings;
            set
            {
                monthViewSettings = value;
                if (value != null)
                {
                    value.Parent = this;
                }
            }
        }

        /// <summary>The grid then holds six whole weeks: the days of the months before and after too.</summary>
        public bool ShowLeadingAndTrailingDays { get; set; }

        /// <summary>
        /// SelectionMode, ShowYearView, InlineViewMode and EnableDatesInPast are only stored here,
        /// since the stub draws no grid of dates. Syncfusion's calendar uses them for selection,
        /// the year view, the inline or agenda view and disabling past dates.
        /// </summary>
        public SelectionMode SelectionMode { get; set; }

        public bool ShowYearView { get; set; }

        /// <summary>The first column of the grid, 0 for Sunday.</summary>
        public int FirstDayofWeek { get; set; }

        public InlineViewMode InlineViewMode { get; set; }

        public bool EnableDatesInPast { get; set; } = true;

        /// <summary>The first day of the month shown.</summary>
        public DateTime DisplayDate => displayDate;

        #endregion

        /// <summary>Shows the next month (the "&gt;" button).</summary>
        public void Forward() => MoveTo(displayDate.AddMonths(1));

        /// <summary>Shows the previous month (the "&lt;" button); not before MinDate's month.</summary>
        public void Backward() => MoveTo(displayDate.AddMonths(-1));

        void MoveTo(DateTime month)
        {
            if (month < new DateTime(MinDate.Year, MinDate.Month, 1) || month > MaxDate)
            {
                return;
            }
            var previous = displayDate;
            displayDate = month;
            Refresh();
            AnnounceMonth(previous);
        }

        void AnnounceMonth(DateTime previous)
        {
            var first = displayDate;
            var count = DateTime.DaysInMonth(displayDate.Year, displayDate.Month);
            if (ShowLeadingAndTrailingDays)
            {
                first = displayDate.AddDays(-(((int)displayDate.DayOfWeek - FirstDayofWeek + 7) % 7));
                count = 42;
            }
            var dates = Enumerable.Range(0, count).Select(d => first.AddDays(d)).ToList();
            var args = new MonthChangedEventArgs(previous, displayDate, dates);
            var command = MonthChangedCommand;
            if (command != null && command.CanExecute(args))
            {
                command.Execute(args);
            }
        }

        static void OnMonthChangedCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var calendar = (SfCalendar)bindable;
            if (newValue != null && !calendar.firstMonthAnnounced)
            {
                calendar.firstMonthAnnounced = true;
                calendar.AnnounceMonth(calendar.displayDate);
            }
        }

        static void OnDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var calendar = (SfCalendar)bindable;
            if (oldValue is INotifyCollectionChanged oldEvents)
            {
                oldEvents.CollectionChanged -= calendar.OnEventsChanged;
            }
            if (newValue is INotifyCollectionChanged newEvents)
            {
                newEvents.CollectionChanged += calendar.OnEventsChanged;
            }
            calendar.RequestRefresh();
        }

        void OnEventsChanged(object sender, NotifyCollectionChangedEventArgs e) => RequestRefresh();

        void RequestRefresh() => refresher.Request();

        /// <summary>
        /// Shows the month only as a name label and one text line per day that has events.
        /// Syncfusion's calendar draws a grid of day cells and shows a day's events when that day
        /// is tapped.
        /// </summary>
        void Refresh()
        {
            if (eventsHost == null)
            {
                return;
            }
            monthLabel.Text = displayDate.ToString("MMMM yyyy", locale);
            backwardButton.IsVisible = ShowNavigationButtons;
            forwardButton.IsVisible = ShowNavigationButtons;

            eventsHost.Children.Clear();
            if (!ShowInlineEvents || DataSource == null)
            {
                return;
            }
            List<CalendarInlineEvent> events;
            try
            {
                events = DataSource.ToList();
            }
            catch (InvalidOperationException)
            {
                // Changed on another thread while being read: that change asks again.
                return;
            }
            var monthEnd = displayDate.AddMonths(1);
            foreach (var day in events.Where(e => e.StartTime >= displayDate && e.StartTime < monthEnd)
                                      .GroupBy(e => e.StartTime.Date).OrderBy(g => g.Key))
            {
                var parts = day.OrderBy(e => e.StartTime)
                    .Select(e => $"{e.StartTime:HH:mm}-{e.EndTime:HH:mm} {e.Subject} ({ColorName(e.Color)})");
                eventsHost.Children.Add(new Label
                {
                    Text = day.Key.ToString("ddd dd/MM", locale) + ": " + string.Join("; ", parts)
                });
            }
        }

        /// <summary>The name of a named colour (Red, Orange, Green...), or its hex value.</summary>
        static string ColorName(Color color)
        {
            foreach (var field in typeof(Color).GetRuntimeFields())
            {
                if (field.IsStatic && field.IsPublic && field.FieldType == typeof(Color) && field.Name != nameof(Color.Default)
                    && field.Name != nameof(Color.Accent) && (Color)field.GetValue(null) == color)
                {
                    return field.Name;
                }
            }
            return color.ToHex();
        }
    }
}
