/*
 * Tap handlers for a page that briefly enlarge and then restore a tapped item; the first handler
 * also switches an icon and its label color between two looks. The image handlers require the
 * sender to be a StackLayout whose first child is a CachedImage and second a Label.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostPage : ContentPage
    {
        public PostPage()
        {
            InitializeComponent();
        }

        async void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            var area = (StackLayout)sender;
            var img = (FFImageLoading.Forms.CachedImage)area.Children[0];
            var label = (Label)area.Children[1];
            // The current file name is the only record of which icon is showing, so the next
            // branch reads it back.
            var filename = (img.Source as FileImageSource).File;
            await img.ScaleTo(1.5, 150, Easing.CubicOut);
            // Not awaited, so the icon swap below runs while the image shrinks.
            img.ScaleTo(1, 150, Easing.CubicIn);
            // A name containing "blue" selects the plain icon and black text; any other name
            // selects the blue icon and blue text.
            if (filename.Contains("blue"))
            {
                label.TextColor = Color.Black;
                img.Source = ImageSource.FromFile("likeicon");
            }
            else
            {
                label.TextColor = Color.FromHex("3578e5");
                img.Source = ImageSource.FromFile("bluelikeicon");
            }
        }

        async void CommentSection_OnTapped(object sender, EventArgs e)
        {
           
            var area = (StackLayout)sender;
            var img = (FFImageLoading.Forms.CachedImage)area.Children[0]; 
            var label = (Label)area.Children[1];
            await img.ScaleTo(1.5, 150, Easing.CubicOut);
            img.ScaleTo(1, 150, Easing.CubicIn);
        }

        async void DoAnimaton_OnTapped(object sender, EventArgs e)
        {
            // Scales the whole layout rather than one child, so no particular children are needed.
            var area = (StackLayout)sender;
            await area.ScaleTo(1.4, 100, Easing.CubicOut);
            area.ScaleTo(1, 50, Easing.CubicIn);
        }

        async void DoAnimaton_OnTapped4(object sender, EventArgs e)
        {
        }
    }
}
