// Stand-in for Syncfusion's text input layout (Syncfusion.XForms.TextInputLayout), written from the app's XAML.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    /// <summary>A holder of an input view (its Content) with the colours the app's style sets.</summary>
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty ContainerBackgroundColorProperty =
            BindableProperty.Create(nameof(ContainerBackgroundColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public static readonly BindableProperty FocusedColorProperty =
            BindableProperty.Create(nameof(FocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public Color ContainerBackgroundColor
        {
            get => (Color)GetValue(ContainerBackgroundColorProperty);
            set => SetValue(ContainerBackgroundColorProperty, value);
        }

        public Color FocusedColor
        {
            get => (Color)GetValue(FocusedColorProperty);
            set => SetValue(FocusedColorProperty, value);
        }
    }
}
