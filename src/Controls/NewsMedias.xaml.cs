/*
 * Shows up to three media thumbnails of a news post side by side in a grid, with a round "+ N"
 * badge when the list holds more than three. Setting Medias runs its change callback, which clears
 * the grid and rebuilds it from the new list. Each thumbnail loads through FFImageLoading's
 * CachedImage and shows a placeholder until the image arrives. ParentViewModel only stores a
 * NewsViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsMedias : ContentView, IDisposable
    {
        public NewsMedias()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty ParentViewModelProperty = BindableProperty.Create(nameof(ParentViewModel), typeof(NewsViewModel), typeof(NewsMedias), null, propertyChanged: ParentViewModelPropertyChanged);

        public NewsViewModel ParentViewModel
        {
            get => (NewsViewModel)GetValue(ParentViewModelProperty);
            set => SetValue(ParentViewModelProperty, value);
        }

        /// <summary>
        /// The callback is empty, so setting ParentViewModel changes nothing on screen.
        /// </summary>
        static void ParentViewModelPropertyChanged(BindableObject bindable, object oldValue, object newValue) { }

        public static readonly BindableProperty MediasProperty = BindableProperty.Create(nameof(Medias), typeof(IList<PostMediaViewModel>), typeof(NewsMedias), null, propertyChanged: MediasPropertyChanged);

        public IList<PostMediaViewModel> Medias
        {
            get => (IList<PostMediaViewModel>)GetValue(MediasProperty);
            set => SetValue(MediasProperty, value);
        }

        /// <summary>
        /// Rebuilds the grid each time Medias is assigned a new list. Changes made inside the same
        /// list do not trigger it.
        /// </summary>
        static void MediasPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as NewsMedias;
            var group = control.grid;
            // Old children are removed first. If the new value is null, this is the only step
            // taken, and the column definitions and visibility stay as they were.
            group.Children.Clear();

            if (newValue is IList<PostMediaViewModel> medias)
            {
                group.IsVisible = true;
                // Columns are rebuilt to match the new count, so two medias give two equal-width
                // columns.
                group.ColumnDefinitions.Clear();

                var columnIndex = 0;
                foreach (var media in medias.Take(3))
                {
                    // Star width splits the row evenly among the images actually shown, from one
                    // to three.
                    group.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                    var image = new CachedImage
                    {
                        Source = media.MediaPath,
                        LoadingPlaceholder = "picto_imageloading.png",
                        Aspect = Aspect.AspectFill,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    // Each thumbnail goes in its own column, from left to right.
                    Grid.SetColumn(image, columnIndex);
                    group.Children.Add(image);

                    columnIndex++;
                }

                // For example, five medias show three images and a badge reading "+ 2". This
                // branch runs only when there are more than three, so column 2 always exists here.
                if (medias.Count > 3)
                {
                    var border = new Frame
                    {
                        CornerRadius = 25,
                        Padding = 5,
                        BackgroundColor = Color.LightGray,
                        WidthRequest = 40,
                        HeightRequest = 40,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Content = new Label
                        {
                            Text = $"+ {medias.Count - 3}",
                            Margin = 10,
                            TextColor = Color.White,
                            FontSize = 13,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center
                            
                        }
                    };
                    // The badge is added after the images, so it draws on top of the third
                    // thumbnail.
                    Grid.SetColumn(border, 2);
                    group.Children.Add(border);
                }
            }
        }

        public void Dispose()
        {
           
        }
    }
}
