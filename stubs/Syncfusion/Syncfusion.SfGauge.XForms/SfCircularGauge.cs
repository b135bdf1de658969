// Stand-in for Syncfusion's circular gauge (Syncfusion.SfGauge.XForms), written from the app's XAML and calls.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    public enum RangeCap { None, Start, End, Both }

    /// <summary>A pointer of a scale (an Element so that its colour can be a dynamic resource of the page).</summary>
    public abstract class Pointer : Element
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(Pointer), Color.Default);

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(double), typeof(Pointer), 0d);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool EnableAnimation { get; set; }
    }

    /// <summary>A pointer drawn as an arc from RangeStart to Value.</summary>
    public class RangePointer : Pointer
    {
        public double RangeStart { get; set; }

        public double Offset { get; set; }

        public double Thickness { get; set; }

        public RangeCap RangeCap { get; set; }
    }

    /// <summary>A scale from StartValue to EndValue carrying pointers.</summary>
    public class Scale : Element
    {
        public Scale()
        {
            Pointers = new ObservableCollection<Pointer>();
            Pointers.CollectionChanged += (s, e) => Children.Adopt(this, e);
        }

        public ObservableCollection<Pointer> Pointers { get; }

        public double StartValue { get; set; }

        public double EndValue { get; set; } = 100;

        public double StartAngle { get; set; }

        public double SweepAngle { get; set; }

        public double RadiusFactor { get; set; }

        public Color RimColor { get; set; }

        public double RimThickness { get; set; }

        public bool ShowLabels { get; set; } = true;

        public bool ShowRim { get; set; } = true;

        public bool ShowTicks { get; set; } = true;
    }

    static class Children
    {
        /// <summary>Parents added scales and pointers so that their dynamic resources resolve.</summary>
        internal static void Adopt(Element parent, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Element child in e.NewItems)
                {
                    child.Parent = parent;
                }
            }
        }
    }

    /// <summary>The gauge: holds its scales (nothing textual to show).</summary>
    public class SfCircularGauge : View
    {
        public SfCircularGauge()
        {
            Scales = new ObservableCollection<Scale>();
            Scales.CollectionChanged += (s, e) => Children.Adopt(this, e);
        }

        public ObservableCollection<Scale> Scales { get; }
    }
}
