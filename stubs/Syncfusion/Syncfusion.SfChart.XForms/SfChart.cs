// Stand-in for Syncfusion's chart (Syncfusion.SfChart.XForms), written from the app's XAML and calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum ChartColorPalette { Metro, Natural, Pineapple, TomatoSpectrum, Custom, None }

    public enum DateTimeIntervalType { Auto, Milliseconds, Seconds, Minutes, Hours, Days, Months, Years }

    public enum DateTimeRangePadding { Auto, None, Round, Additional }

    public enum AxisLabelsIntersectAction { None, Hide, MultipleRows }

    public enum ZoomMode { X, Y, XY }

    public enum ChartLegendIcon { Rectangle, Circle, Diamond, SeriesType, None }

    public class ChartColorModel
    {
        public ChartColorPalette Palette { get; set; }
    }

    /// <summary>The chart's title; a change of Text shows at once.</summary>
    public class ChartTitle : BindableObject
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartTitle), string.Empty);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    public class ChartAxisTitle
    {
        public string Text { get; set; }

        public Font Font { get; set; }

        public Thickness Margin { get; set; }
    }

    public class ChartAxisLabelStyle
    {
        public Color TextColor { get; set; }

        public Font Font { get; set; }

        /// <summary>The .NET format of the axis's values (e.g. "MMM").</summary>
        public string LabelFormat { get; set; }
    }

    public abstract class ChartAxis
    {
        public ChartAxisTitle Title { get; set; }

        public ChartAxisLabelStyle LabelStyle { get; set; }

        public bool IsVisible { get; set; } = true;

        public bool ShowMajorGridLines { get; set; } = true;

        public bool ShowMinorGridLines { get; set; }

        public double PlotOffset { get; set; }

        public AxisLabelsIntersectAction LabelsIntersectAction { get; set; }

        internal string Format(object value)
        {
            var format = LabelStyle?.LabelFormat;
            return !string.IsNullOrEmpty(format) && value is IFormattable formattable
                ? formattable.ToString(format, null)
                : value?.ToString() ?? string.Empty;
        }
    }

    public class DateTimeAxis : ChartAxis
    {
        /// <summary>
        /// IntervalType, Interval, Minimum, Maximum and RangePadding are only stored here: the stub
        /// lists every point as text, with no range or ticks. Syncfusion's chart uses them to set
        /// the axis range and its labels.
        /// </summary>
        public DateTimeIntervalType IntervalType { get; set; }

        public double Interval { get; set; }

        public DateTime? Minimum { get; set; }

        public DateTime? Maximum { get; set; }

        public DateTimeRangePadding RangePadding { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
    }

    public abstract class ChartBehavior
    {
    }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        /// <summary>
        /// Only stored: nothing here zooms or pans, unlike Syncfusion's chart, where this behaviour
        /// enables pinch and selection zooming.
        /// </summary>
        public bool EnableSelectionZooming { get; set; } = true;

        public ZoomMode ZoomMode { get; set; } = ZoomMode.XY;

        public double MaximumZoomLevel { get; set; }
    }

    public class ChartBehaviorCollection : ObservableCollection<ChartBehavior>
    {
    }

    /// <summary>A series of points read from ItemsSource through XBindingPath and YBindingPath.</summary>
    public abstract class ChartSeries
    {
        object itemsSource;
        string xBindingPath;
        string yBindingPath;
        string label;

        public object ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged oldItems)
                {
                    oldItems.CollectionChanged -= OnItemsChanged;
                }
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged newItems)
                {
                    newItems.CollectionChanged += OnItemsChanged;
                }
                Chart?.Refresh();
            }
        }

        public string XBindingPath
        {
            get => xBindingPath;
            set { xBindingPath = value; Chart?.Refresh(); }
        }

        public string YBindingPath
        {
            get => yBindingPath;
            set { yBindingPath = value; Chart?.Refresh(); }
        }

        public string Label
        {
            get => label;
            set { label = value; Chart?.Refresh(); }
        }

        /// <summary>
        /// Color, LegendIcon, EnableTooltip, EnableAnimation and TooltipTemplate are only stored,
        /// since the stub shows points as text labels. Syncfusion's chart uses them to colour,
        /// animate and add tooltips to the drawn columns.
        /// </summary>
        public Color Color { get; set; }

        public ChartLegendIcon LegendIcon { get; set; }

        public bool EnableTooltip { get; set; }

        public bool EnableAnimation { get; set; }

        public DataTemplate TooltipTemplate { get; set; }

        internal SfChart Chart { get; set; }

        /// <summary>The (x, y) values of the points.</summary>
        public IEnumerable<KeyValuePair<object, object>> Points()
        {
            if (!(ItemsSource is IEnumerable items))
            {
                yield break;
            }
            foreach (var item in items.Cast<object>().ToList())
            {
                yield return new KeyValuePair<object, object>(Read(item, XBindingPath), Read(item, YBindingPath));
            }
        }

        static object Read(object item, string path)
        {
            if (item == null || string.IsNullOrEmpty(path))
            {
                return item;
            }
            foreach (var name in path.Split('.'))
            {
                item = item?.GetType().GetRuntimeProperty(name)?.GetValue(item);
            }
            return item;
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Chart?.Refresh();
    }

    public class ColumnSeries : ChartSeries
    {
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    /// <summary>
    /// Shows, as text, its title and for each series its label then a line per point: the x value (in the primary
    /// axis's LabelFormat) and the y value (in the secondary axis's LabelFormat).
    /// </summary>
    public class SfChart : ContentView
    {
        readonly StackLayout host;
        ChartTitle title;
        readonly Syncfusion.StandIn.MainThreadRefresh refresher;

        public SfChart()
        {
            refresher = new Syncfusion.StandIn.MainThreadRefresh(Show);
            host = new StackLayout { Spacing = 0 };
            Content = host;
            Series = new ChartSeriesCollection();
            Series.CollectionChanged += (s, e) =>
            {
                foreach (var series in Series)
                {
                    series.Chart = this;
                }
                Refresh();
            };
            ChartBehaviors = new ChartBehaviorCollection();
        }

        public ChartSeriesCollection Series { get; }

        public ChartBehaviorCollection ChartBehaviors { get; }

        public ChartColorModel ColorModel { get; set; }

        public ChartAxis PrimaryAxis { get; set; }

        public ChartAxis SecondaryAxis { get; set; }

        public ChartTitle Title
        {
            get => title;
            set
            {
                if (title != null)
                {
                    title.PropertyChanged -= OnTitleChanged;
                }
                title = value;
                if (title != null)
                {
                    title.PropertyChanged += OnTitleChanged;
                }
                Refresh();
            }
        }

        void OnTitleChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => Refresh();

        internal void Refresh() => refresher.Request();

        /// <summary>
        /// Lists the title and each point as text labels. Syncfusion's chart instead draws columns
        /// against axes and uses ColorModel for their colours.
        /// </summary>
        void Show()
        {
            host.Children.Clear();
            if (!string.IsNullOrEmpty(Title?.Text))
            {
                host.Children.Add(new Label { Text = Title.Text });
            }
            foreach (var series in Series)
            {
                List<KeyValuePair<object, object>> points;
                try
                {
                    points = series.Points().ToList();
                }
                catch (InvalidOperationException)
                {
                    // Changed on another thread while being read: that change asks again.
                    continue;
                }
                if (points.Count == 0)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(series.Label))
                {
                    host.Children.Add(new Label { Text = series.Label });
                }
                foreach (var point in points)
                {
                    var x = PrimaryAxis?.Format(point.Key) ?? point.Key?.ToString();
                    var y = SecondaryAxis?.Format(point.Value) ?? point.Value?.ToString();
                    host.Children.Add(new Label { Text = $"{x}: {y}" });
                }
            }
        }
    }
}
