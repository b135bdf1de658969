/*
 * A chart view that plots a wallet's history. Its first series takes its colour from MainColor and
 * its title from Label, both pushed in by change callbacks. When the binding context becomes a
 * CurrentWalletViewModel, the series is fed that model's History, with Date on the X axis against
 * Done on the Y axis.
 */
using Syncfusion.SfChart.XForms;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryControl : ContentView
    {
        public static readonly BindableProperty MainColorProperty = BindableProperty.Create("MainColor", typeof(Color), typeof(HistoryControl), Color.Default, BindingMode.OneWay, null, MainColorPropertyChanged);
        public Color MainColor
        {
            get => (Color)GetValue(MainColorProperty);
            set => SetValue(MainColorProperty, value);
        }
        /// <summary>
        /// Copies each new colour straight onto ControlSeries1, so the series redraws in it without
        /// any XAML binding.
        /// </summary>
        private static void MainColorPropertyChanged(BindableObject bindable, object oldValue, object newValue) => (bindable as HistoryControl).ControlSeries1.Color = (Color)newValue;

        public static readonly BindableProperty SubColorProperty = BindableProperty.Create("SubColor", typeof(Color), typeof(HistoryControl), Color.Default, BindingMode.OneWay, null, SubColorPropertyChanged);
        public Color SubColor
        {
            get => (Color)GetValue(SubColorProperty);
            set => SetValue(SubColorProperty, value);
        }
        private static void SubColorPropertyChanged(BindableObject bindable, object oldValue, object newValue) { }

        public static readonly BindableProperty LabelProperty = BindableProperty.Create("Label", typeof(string), typeof(HistoryControl), "", BindingMode.OneWay, null, LabelPropertyChanged);
        public string Label
        {
            // The default value is "", so an unset label reads back as an empty string.
            get => GetValue(LabelProperty).ToString();
            set => SetValue(LabelProperty, value);
        }
        /// <summary>
        /// Mirrors every new label value into the ControlTitle text.
        /// </summary>
        private static void LabelPropertyChanged(BindableObject bindable, object oldValue, object newValue) => (bindable as HistoryControl).ControlTitle.Text = newValue.ToString();

        public HistoryControl()
        {
            InitializeComponent();

            this.BindingContextChanged += (sender, e) =>
            {
                CurrentWalletViewModel viewModel = this.BindingContext as CurrentWalletViewModel;
                // A context of any other type leaves the series' previous source and paths
                // unchanged.
                if (viewModel != null)
                {
                    ControlSeries1.ItemsSource    = viewModel.History;
                    // The paths name properties of each History item, which are read by name at
                    // runtime.
                    ControlSeries1.XBindingPath   = "Date";
                    ControlSeries1.YBindingPath   = "Done";
                }
            };
        }
    }
}
