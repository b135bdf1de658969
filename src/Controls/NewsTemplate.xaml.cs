/*
 * Displays a news item card whose tap handlers pulse a like or comment icon, and for likes flip
 * its state. Each handler expects the tapped StackLayout to hold a CachedImage first and a Label
 * second. The like state is kept only in the image's file name.
 */
using System;
using Victoria.DelegateApp.Portable.ViewModels;
using Lottie.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace Victoria.DelegateApp.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsTemplate : ContentView
    {
        /// <summary>
        /// One-way bindable property, null by default, so a containing page can bind a
        /// NewsViewModel into each template.
        /// </summary>
        public static readonly BindableProperty ParentViewModelProperty = BindableProperty.Create(nameof(ParentViewModel), typeof(NewsViewModel), typeof(NewsTemplate), null, BindingMode.OneWay, null, ParentViewModelPropertyChanged);

        public NewsTemplate()
        {
            InitializeComponent();
        }

        public NewsViewModel ParentViewModel
        {
            get => (NewsViewModel)GetValue(ParentViewModelProperty);
            set => SetValue(ParentViewModelProperty, value);
        }

        static void ParentViewModelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        async void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            var stackLayout = (StackLayout)sender;

            var img = (CachedImage)stackLayout.Children[0];
            var lbl = (Label)stackLayout.Children[1];
            // Requires a file-based image source, since the liked state is read from its file
            // name.
            var imgName = (img.Source as FileImageSource).File;

            // Grows the icon to 1.5x in 150 ms and waits, then starts the shrink without waiting,
            // so the swap below happens while it shrinks.
            await img.ScaleTo(1.5, 150, Easing.CubicOut);
            img.ScaleTo(1, 150, Easing.CubicIn);

            // Example: "bluelikeicon" contains "blue", so it becomes "likeicon" with black text.
            // Any other name switches to the blue icon and text.
            if (imgName.Contains("blue"))
            {
                lbl.TextColor = Color.Black;
                img.Source = ImageSource.FromFile("likeicon");
            }
            else
            {
                lbl.TextColor = Color.FromHex("3578e5");
                img.Source = ImageSource.FromFile("bluelikeicon");
            }
        }

        async void CommentSection_OnTapped(object sender, EventArgs e)
        {
            var stackLayout = (StackLayout)sender;

            var img = (CachedImage)stackLayout.Children[0];
            var lbl = (Label)stackLayout.Children[1];

            // Same pulse as the like icon, with no state change.
            await img.ScaleTo(1.5, 150, Easing.CubicOut);
            img.ScaleTo(1, 150, Easing.CubicIn);
        }
    }
}
