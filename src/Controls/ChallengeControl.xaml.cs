/*
 * Shows challenge progress on a gauge whose two pointers can be recolored through bindable
 * properties. MainColor drives the done pointer and SubColor the total pointer. When the binding
 * context becomes a ChallengeViewModel, the scale end and pointer values are set from its Target,
 * Done and ResolvedDone.
 */
namespace Victoria.DelegateApp.Portable.Controls {
    using System;
    using Syncfusion.SfGauge.XForms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ChallengeControl : Xamarin.Forms.ContentView {
        public static readonly BindableProperty MainColorProperty = BindableProperty.Create(nameof(MainColor), typeof(Color), typeof(ChallengeControl), Color.Default, BindingMode.TwoWay, propertyChanged: MainColorPropertyChanged);
        
        public Color MainColor {
            get { return (Color)GetValue(MainColorProperty); }
            set { SetValue(MainColorProperty, value); }
        }

        /// <summary>
        /// Pushes each new MainColor straight onto the done pointer.
        /// </summary>
        private static void MainColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ChallengeControl).ControlPointerDone.Color = (Color)newValue;
        }

        public static readonly BindableProperty SubColorProperty = BindableProperty.Create(nameof(SubColor), typeof(Color), typeof(ChallengeControl), Color.Default, BindingMode.TwoWay, propertyChanged: SubColorPropertyChanged);
        
        public Color SubColor {
            get { return (Color)GetValue(SubColorProperty); }
            set { SetValue(SubColorProperty, value); }
        }

        /// <summary>
        /// Pushes each new SubColor onto the total pointer.
        /// </summary>
        private static void SubColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ChallengeControl).ControlPointerTotal.Color = (Color)newValue;
        }

        public ChallengeControl() {
            InitializeComponent();
            BindingContextChanged += ChallengeControl_BindingContextChanged;
        }

        /// <summary>
        /// Runs on each binding context change; a context that is not a ChallengeViewModel leaves
        /// the gauge unchanged.
        /// </summary>
        void ChallengeControl_BindingContextChanged(object sender, EventArgs e)
        {
            var vm = BindingContext as ViewModels.ChallengeViewModel;
            if (vm!=null)
            {
                // The scale ends at Target, so every pointer value is read against it.
                ControlScale.EndValue = vm.Target;
                if (vm.IsDone)
                {
                    // A finished challenge pins the done pointer at the scale end and caps both
                    // ends; the total pointer is not touched.
                    ControlPointerDone.Value = vm.Target;
                    ControlPointerDone.RangeCap = RangeCap.Both;
                }
                else
                {
                    ControlPointerDone.Value = vm.Done;
                    // The total pointer begins where the done pointer ends. With Done 4 and
                    // ResolvedDone 6, it covers only 4 to 6.
                    ControlPointerTotal.RangeStart = vm.Done;
                    ControlPointerTotal.Value = vm.ResolvedDone;
                }
            }
        }
    }
}
