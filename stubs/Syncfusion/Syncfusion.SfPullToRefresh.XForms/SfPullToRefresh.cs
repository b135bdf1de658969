// Stand-in for Syncfusion's pull-to-refresh holder (Syncfusion.SfPullToRefresh.XForms), written from the app's XAML and calls.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public enum TransitionType { SlideOnTop, Push }

    /// <summary>Shows PullableContent; a pull (Refresh) sets IsRefreshing and raises Refreshing.</summary>
    [ContentProperty(nameof(PullableContent))]
    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty PullableContentProperty =
            BindableProperty.Create(nameof(PullableContent), typeof(View), typeof(SfPullToRefresh), null,
                propertyChanged: (b, o, n) => ((SfPullToRefresh)b).Content = (View)n);

        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay);

        public static readonly BindableProperty ProgressStrokeColorProperty =
            BindableProperty.Create(nameof(ProgressStrokeColor), typeof(Color), typeof(SfPullToRefresh), Color.Default);

        public View PullableContent
        {
            get => (View)GetValue(PullableContentProperty);
            set => SetValue(PullableContentProperty, value);
        }

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public Color ProgressStrokeColor
        {
            get => (Color)GetValue(ProgressStrokeColorProperty);
            set => SetValue(ProgressStrokeColorProperty, value);
        }

        /// <summary>
        /// In this stub the sizes, thresholds, colour and TransitionMode are only held and no pull
        /// indicator is drawn, whereas Syncfusion's control uses them to draw the pull indicator
        /// and time the pull.
        /// </summary>
        public double RefreshContentHeight { get; set; } = 48;

        public double RefreshContentWidth { get; set; } = 48;

        public double RefreshContentThreshold { get; set; }

        public double PullingThreshold { get; set; } = 200;

        public TransitionType TransitionMode { get; set; }

        public event EventHandler Refreshing;

        /// <summary>A pull past the threshold: starts refreshing and lets the page's handler do the work.</summary>
        public void Refresh()
        {
            if (IsRefreshing)
            {
                return;
            }
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
        }
    }
}
