// Stand-in for FFImageLoading's cached image (FFImageLoading.Forms.CachedImage), written from the app's XAML and calls.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>An Image with placeholders, downsampling and transformations; each source it shows is noted in the image cache.</summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty ErrorPlaceholderProperty =
            BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public CachedImage()
        {
            Transformations = new List<ITransformation>();
            // Only the source is noted for the cache; placeholders, downsampling and
            // transformations are kept but never applied, unlike FFImageLoading, which uses them
            // when it loads the image.
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == SourceProperty.PropertyName)
                {
                    ImageService.Instance.Remember(Source);
                }
            };
        }

        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        public ImageSource ErrorPlaceholder
        {
            get => (ImageSource)GetValue(ErrorPlaceholderProperty);
            set => SetValue(ErrorPlaceholderProperty, value);
        }

        public List<ITransformation> Transformations { get; set; }

        public double DownsampleWidth { get; set; }

        public double DownsampleHeight { get; set; }

        public bool DownsampleUseDipUnits { get; set; }
    }
}
