/*
 * A XAML-backed content view that shows a caption and a value as two named child labels,
 * ControlLabel and ControlValue. It has five bindable properties, and each one's change callback
 * copies the new value straight onto those labels. Label and ValueLabel set the two texts, Color
 * tints only the value, and IsBold and Size style both labels. Callbacks fire only when a stored
 * value actually changes, so defaults such as Size "12" reach the labels only once a different
 * value is set. The constructor must build the XAML children before any callback can touch them.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HorizontalGauge : ContentView
    {
        /// <summary>
        /// Caption text, defaulting to an empty string and binding two-way; each change is mirrored
        /// into ControlLabel by LabelPropertyChanged.
        /// </summary>
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(propertyName: "Label",
                                                              returnType: typeof(string),
                                                              declaringType: typeof(HorizontalGauge),
                                                              defaultValue: "",
                                                              defaultBindingMode: BindingMode.TwoWay,
                                                              propertyChanged: LabelPropertyChanged);

        public string Label
        {
            get
            {
                // The stored object is returned through ToString, so the property always reads
                // back as text.
                return GetValue(LabelProperty).ToString();
            }
            set
            {
                SetValue(LabelProperty, value);
            }
        }

        /// <summary>
        /// Static callback shared by every gauge; bindable is the gauge whose Label changed, and
        /// its caption label receives the new text.
        /// </summary>
        private static void LabelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as HorizontalGauge;
            control.ControlLabel.Text = newValue.ToString();
        }

        /// <summary>
        /// Value text, mirrored into ControlValue rather than the caption.
        /// </summary>
        public static readonly BindableProperty ValueLabelProperty = BindableProperty.Create(
                                                               propertyName: "ValueLabel",
                                                               returnType: typeof(string),
                                                               declaringType: typeof(HorizontalGauge),
                                                               defaultValue: "",
                                                               defaultBindingMode: BindingMode.TwoWay,
                                                               propertyChanged: ValueLabelPropertyChanged);
        public string ValueLabel
        {
            get
            {
                return GetValue(ValueLabelProperty).ToString();
            }
            set
            {
                SetValue(ValueLabelProperty, value);
            }
        }
        /// <summary>
        /// Same pattern as LabelPropertyChanged, but targets the value label.
        /// </summary>
        private static void ValueLabelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as HorizontalGauge;
            control.ControlValue.Text = newValue.ToString();
        }

        /// <summary>
        /// Text colour for the value label only; the caption keeps whatever colour the XAML gives
        /// it.
        /// </summary>
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(
                                                               propertyName: "Color",
                                                               returnType: typeof(Color),
                                                               declaringType: typeof(HorizontalGauge),
                                                               defaultValue: Color.Default,
                                                               defaultBindingMode: BindingMode.TwoWay,
                                                               propertyChanged: ColorPropertyChanged);
        public Color Color
        {
            get
            {
                return (Color)GetValue(ColorProperty);
            }
            set
            {
                SetValue(ColorProperty, value);
            }
        }
        /// <summary>
        /// newValue is unboxed directly to Color, matching the property's declared return type.
        /// </summary>
        private static void ColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as HorizontalGauge;
            control.ControlValue.TextColor = (Color)newValue;
        }

        /// <summary>
        /// Bold toggle applied to both labels at once, default off.
        /// </summary>
        public static readonly BindableProperty IsBoldProperty = BindableProperty.Create(
                                                               propertyName: "IsBold",
                                                               returnType: typeof(bool),
                                                               declaringType: typeof(HorizontalGauge),
                                                               defaultValue: false,
                                                               defaultBindingMode: BindingMode.TwoWay,
                                                               propertyChanged: IsBoldPropertyChanged);

        public bool IsBold
        {
            get
            {
                return (bool)GetValue(IsBoldProperty);
            }
            set
            {
                SetValue(IsBoldProperty, value);
            }
        }

        private static void IsBoldPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as HorizontalGauge;
            // The boxed bool is turned back into text and parsed, so true becomes "True" and then
            // Bold, and false becomes None; both lines use the same result.
            control.ControlLabel.FontAttributes = bool.Parse(newValue.ToString()) ? FontAttributes.Bold : FontAttributes.None;
            control.ControlValue.FontAttributes = bool.Parse(newValue.ToString()) ? FontAttributes.Bold : FontAttributes.None;
        }

        /// <summary>
        /// Font size is held as a string, default "12", and parsed to a number only when it
        /// changes.
        /// </summary>
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(propertyName: "Size",
                                                             returnType: typeof(string),
                                                             declaringType: typeof(HorizontalGauge),
                                                             defaultValue: "12",
                                                             defaultBindingMode: BindingMode.TwoWay,
                                                             propertyChanged: SizePropertyChanged);

        public string Size
        {
            get
            {
                return GetValue(SizeProperty).ToString();
            }
            set
            {
                SetValue(SizeProperty, value);
            }
        }

        private static void SizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as HorizontalGauge;
            // The caption is drawn one point larger than the value. For example, Size "14" gives
            // the caption 15 and the value 14. Double.Parse uses the current culture, so text that
            // is not a number there throws FormatException.
            control.ControlLabel.FontSize = Double.Parse(newValue.ToString()) + 1;
            control.ControlValue.FontSize = Double.Parse(newValue.ToString());
        }
        
        /// <summary>
        /// Builds the XAML tree, including ControlLabel and ControlValue, which every property
        /// callback writes to. Any property set on this instance must come after this constructor
        /// has run.
        /// </summary>
        public HorizontalGauge()
        {
            InitializeComponent();
        }

    }
}
