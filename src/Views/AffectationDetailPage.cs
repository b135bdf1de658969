/*
 * Builds, in code, a page that shows one demo's date, main contact, status and shop above a
 * horizontal Syncfusion list of kits. Each kit card shows the kit's previous, current and next
 * affectation. The page registers itself in its own name scope under "AffectationDetailPageRef".
 * Each kit card gets the page through parentValues and looks up that name, so its buttons can bind
 * to the page's view model commands rather than to the kit item. Page-level labels bind to the
 * BindingContext (Demo, Kits, IsConnected, Loc), while card bindings resolve against each kit
 * item.
 */
using System;
using Victoria.DelegateApp.Portable;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Victoria.DelegateApp.Portable.Infrastructure.Extensions;
using ListView = Syncfusion.ListView.XForms.SfListView;
using NavigationPage = Xamarin.Forms.NavigationPage;
using VisualElement = Xamarin.Forms.VisualElement;
using Syncfusion.SfCalendar.XForms;
using Victoria.DelegateApp.Portable.ViewModels;
using Victoria.DelegateApp.Portable.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Victoria.DelegateApp.Portable.Models;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AffectationDetailPage : ContentPage
    {
        /// <summary>
        /// Holds the page itself. nameof turns this field's name into the key registered in the
        /// name scope, and LoadDataTemplate searches for the same text as a string literal, so the
        /// field name and that literal must stay identical.
        /// </summary>
        private AffectationDetailPage AffectationDetailPageRef;
        /// <summary>
        /// Set to the kits list view while the visual tree is built.
        /// </summary>
        private SfListView AffectationsListing;

        public AffectationDetailPage()
        {
            // Builds the whole visual tree and name scope; the page-level bindings then resolve
            // against whatever BindingContext is set later.
            InitializeComponent();
            // This is an iOS-specific setting, so it has no effect on other platforms.
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
        }

        /// <summary>
        /// The root grid has three rows: row 0 is the offline banner, row 1 is the demo header, and
        /// row 2 is the kit list, which takes the remaining height. The name scope is registered
        /// before the list's ItemTemplate is assigned. Pull-to-refresh wraps the grid and clears
        /// its indicator as soon as RefreshCommand.Execute returns.
        /// </summary>
        private void InitializeComponent()
        {
            AffectationDetailPageRef = this;
            // The kit template finds the page by this name, as a compiled XAML template would.
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName(nameof(AffectationDetailPageRef), this);
            BackgroundColor = Color.White;

            // Navigation bar title: demo date and main contact
            var titleDateLabel = new Label { FontSize = 13 };
            titleDateLabel.SetBinding(Label.TextProperty, new Binding("Demo.DemoDate", stringFormat: "{0:dd/MM/yyyy HH:mm}"));

            var titleContactLabel = new Label { FontSize = 13 };
            titleContactLabel.SetBinding(Label.TextProperty, new Binding("Demo.MainContact.DisplayName"));

            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 5, 0, 5),
                VerticalOptions = LayoutOptions.Center
            };
            titleView.Children.Add(titleDateLabel);
            titleView.Children.Add(titleContactLabel);
            NavigationPage.SetTitleView(this, titleView);

            var rootGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 20),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Offline banner
            var offlineBanner = new StackLayout
            {
                BackgroundColor = Color.Red,
                Margin = new Thickness(0, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 5)
            };
            offlineBanner.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsConnected", converter: new NotBooleanConverter()));
            var offlineLabel = new Label
            {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center
            };
            offlineLabel.SetBinding(Label.TextProperty, new Binding("Loc[Error_PleaseDoConnectToInternet]"));
            offlineBanner.Children.Add(offlineLabel);
            Grid.SetRow(offlineBanner, 0);
            rootGrid.Children.Add(offlineBanner);

            // Demo header
            var header = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(10)
            };
            header.SetDynamicResource(VisualElement.BackgroundColorProperty, "Theme3");

            var headerTitle = new Label
            {
                FontSize = 30,
                Margin = new Thickness(0, 0, 0, 10),
                HorizontalTextAlignment = TextAlignment.Center
            };
            headerTitle.SetBinding(Label.TextProperty, new Binding("Loc[Label_DemoAffectation]"));
            headerTitle.SetDynamicResource(Label.FontFamilyProperty, "HumanRegulatFont");
            header.Children.Add(headerTitle);

            var dateRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Center
            };
            dateRow.Children.Add(new Image
            {
                Source = ImageSource.FromFile("picto_calendar.png"),
                WidthRequest = 16,
                Margin = new Thickness(5, 0)
            });
            var dateLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            dateLabel.SetBinding(Label.TextProperty, new Binding("Demo.DemoDate", stringFormat: "{0:dd/MM/yyyy}"));
            dateRow.Children.Add(dateLabel);
            dateRow.Children.Add(new Image
            {
                Source = ImageSource.FromFile("picto_clock.png"),
                WidthRequest = 16,
                Margin = new Thickness(10, 0, 5, 0)
            });
            var timeLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            timeLabel.SetBinding(Label.TextProperty, new Binding("Demo.DemoDate", stringFormat: "{0:HH:mm}"));
            dateRow.Children.Add(timeLabel);
            header.Children.Add(dateRow);

            var contactBlock = new StackLayout { HorizontalOptions = LayoutOptions.Center };
            var contactNameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            contactNameLabel.SetBinding(Label.TextProperty, new Binding("Demo.MainContact.DisplayName"));
            contactBlock.Children.Add(contactNameLabel);
            var contactLocationLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, -4, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            contactLocationLabel.SetBinding(Label.TextProperty, new Binding("Demo.MainContact.DisplayLocation"));
            contactBlock.Children.Add(contactLocationLabel);
            header.Children.Add(contactBlock);

            var badgeRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var statusFrame = new Frame
            {
                CornerRadius = 5,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(5)
            };
            statusFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Demo", converter: new DemoStatusToColorConverter()));
            var statusLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White
            };
            statusLabel.SetBinding(Label.TextProperty, new Binding("Demo", converter: new DemoStatusToLabelConverter()));
            statusFrame.Content = statusLabel;
            badgeRow.Children.Add(statusFrame);

            var shopFrame = new Frame
            {
                CornerRadius = 5,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(5)
            };
            shopFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("Demo.Shop", converter: new TrueIfNotNullOrEmptyConverter()));
            var shopContent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            var shopCaptionLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center
            };
            shopCaptionLabel.SetBinding(Label.TextProperty, new Binding("Loc[Label_Shop]"));
            shopContent.Children.Add(shopCaptionLabel);
            var shopNameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center
            };
            shopNameLabel.SetBinding(Label.TextProperty, new Binding("Demo.Shop"));
            shopContent.Children.Add(shopNameLabel);
            shopFrame.Content = shopContent;
            badgeRow.Children.Add(shopFrame);

            header.Children.Add(badgeRow);
            Grid.SetRow(header, 1);
            rootGrid.Children.Add(header);

            // Kits listing
            var kitsListing = new SfListView
            {
                ItemSize = 250,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                Orientation = Syncfusion.ListView.XForms.Orientation.Horizontal
            };
            kitsListing.SetBinding(SfListView.ItemsSourceProperty, new Binding("Kits"));
            kitsListing.ItemTemplate = new DataTemplate(LoadKitTemplate);
            AffectationsListing = kitsListing;
            Grid.SetRow(kitsListing, 2);
            rootGrid.Children.Add(kitsListing);

            // Pull to refresh reloads the kits
            var pullToRefresh = new SfPullToRefresh { PullableContent = rootGrid };
            pullToRefresh.Refreshing += (sender, e) =>
            {
                (BindingContext as AffectationDetailPageViewModel).RefreshCommand.Execute(null);
                pullToRefresh.IsRefreshing = false;
            };
            Content = pullToRefresh;
        }

        /// <summary>
        /// Passed to DataTemplate as a factory. It runs each time the list creates a card, building
        /// a fresh AffectationTemplate whose only parent value is this page.
        /// </summary>
        private object LoadKitTemplate()
        {
            return new AffectationTemplate { parentValues = new object[] { this } }.LoadDataTemplate();
        }

		private sealed partial class AffectationTemplate
		{
			/// <summary>
			/// Objects searched, in order, for a name scope holding a requested name; here it holds
			/// only the page.
			/// </summary>
			internal object[] parentValues;

			internal object LoadDataTemplate ()
			{
				// The card's Command bindings use pageRef as their Source, so "BindingContext.…"
				// paths resolve on the page's view model instead of on the kit item that is the
				// card's own BindingContext.
				var pageRef = FindReference ("AffectationDetailPageRef");

				// Row 0 fits the kit badge, and rows 1 to 3 split the rest 2:3:2. For example,
				// with 700 units left over, the previous, current and next rows get 200, 300 and
				// 200.
				return new Grid {
					Padding = new Thickness (5),
					Margin = new Thickness (3),
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					RowDefinitions = {
						new RowDefinition{ Height = GridLength.Auto },
						new RowDefinition{ Height = new GridLength (2, GridUnitType.Star) },
						new RowDefinition{ Height = new GridLength (3, GridUnitType.Star) },
						new RowDefinition{ Height = new GridLength (2, GridUnitType.Star) }
					},

					Children = {
						With (new Frame {
							HasShadow = false,
							CornerRadius = 10,
							Padding = new Thickness (10, 5),
							Margin = new Thickness (10, 0),
							VerticalOptions = LayoutOptions.Center,
							HorizontalOptions = LayoutOptions.Center,
							Content = With (new Label {
								FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
								TextColor = Color.White,
								HorizontalTextAlignment = TextAlignment.Center,
							}, label => label.SetBinding (Label.TextProperty, "Kit")),
						}, frame => {
							Grid.SetRow (frame, 0);
							// A dynamic resource, so the badge recolours if the ThemeStrong
							// resource changes at runtime.
							frame.SetDynamicResource (VisualElement.BackgroundColorProperty, "ThemeStrong");
						}),

						With (new Frame {
							HasShadow = false,
							CornerRadius = 0,
							Padding = new Thickness (5),
							Margin = new Thickness (5, 0),
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Content = new StackLayout {
								Padding = new Thickness (5, 0),
								VerticalOptions = LayoutOptions.FillAndExpand,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Spacing = 0,
								Children = {
									new Label {
										Text = Localize ("Label_PreviousAffectation"),
										FontSize = Device.GetNamedSize (NamedSize.Micro, typeof (Label)),
										HorizontalTextAlignment = TextAlignment.Center,
									},
								new BoxView {
										HeightRequest = 1,
										BackgroundColor = Color.White,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										Margin = new Thickness(1, 0, 1, 5)
								},
									With (new Label {
										FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
										HorizontalTextAlignment = TextAlignment.Center,
									}, label => label.SetBinding (Label.TextProperty, "PreviousAffectation.DemoDate", stringFormat: "{0:dd/MM/yyyy - HH:mm}")),
									With (new Label{
										FontSize = Device.GetNamedSize (NamedSize.Micro, typeof (Label)),
										HorizontalTextAlignment = TextAlignment.Center,
									}, label => label.SetBinding (Label.TextProperty, "PreviousAffectation.DisplayName")),
									With (new Label{
										FontSize = Device.GetNamedSize (NamedSize.Micro, typeof (Label)),
										HorizontalTextAlignment = TextAlignment.Center,
									}, label => label.SetBinding (Label.TextProperty, "PreviousAffectation.DisplayLocation")),
								}
							},
						}, frame => {
							Grid.SetRow (frame, 1);
							// The previous-affectation block shows only when
							// PreviousAffectation.IsSet is true; otherwise row 1 stays empty.
							frame.SetBinding (VisualElement.IsVisibleProperty, "PreviousAffectation.IsSet");
							frame.SetDynamicResource (VisualElement.BackgroundColorProperty, "Theme3");
						}),

						With (new Frame {
							HasShadow = false,
							CornerRadius = 0,
							Padding = new Thickness (5),
							Margin = new Thickness (5, 0),
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Content = new StackLayout {
								Padding = new Thickness (5, 0),
								VerticalOptions = LayoutOptions.FillAndExpand,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Spacing = 0,
								Children = {
									new Label {
										Text = Localize ("Label_CurrentAffectation"),
										FontSize = Device.GetNamedSize (NamedSize.Micro, typeof (Label)),
										HorizontalTextAlignment = TextAlignment.Center,
									},
								new BoxView {
										HeightRequest = 1,
										BackgroundColor = Color.White,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										Margin = new Thickness(1, 0, 1, 5)
								},
									With (new Label {
										FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
										HorizontalTextAlignment = TextAlignment.Center,
									}, label => label.SetBinding (Label.TextProperty, "CurrentAffectation.DemoDate", stringFormat: "{0:dd/MM/yyyy - HH:mm}")),
									With (new Label{
										FontSize = Device.GetNamedSize (NamedSize.Micro, typeof (Label)),
										HorizontalTextAlignment = TextAlignment.Center,
									}, label => label.SetBinding (Label.TextProperty, "CurrentAffectation.DisplayName")),
									With (new Label{
										FontSize = Device.GetNamedSize (NamedSize.Micro, typeof (Label)),
										HorizontalTextAlignment = TextAlignment.Center,
									}, label => label.SetBinding (Label.TextProperty, "CurrentAffectation.DisplayLocation")),
									With (new Button{
										Text = Localize ("Button_UnAffect"),
										Margin = new Thickness (0, 5, 0, 0),
										FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Button)),
										BackgroundColor = Color.FromRgba(255, 90, 100, 255),
										TextColor = Color.White,
									}, button => {
										// The command comes from the page's view model, while the
										// parameter below is the card's own CurrentAffectation.
										button.SetBinding (Button.CommandProperty, new Binding ("BindingContext.UnaffectationCommand", source: pageRef));
										button.SetBinding (Button.CommandParameterProperty, "CurrentAffectation");
									}),
								}
							},
						}, frame => {
							// This frame shares row 2 with the Affect layout further down. That
							// layout binds the same IsSet flag through NotBooleanConverter, so the
							// two are shown in turn.
							Grid.SetRow (frame, 2);
							frame.SetBinding (VisualElement.IsVisibleProperty, "CurrentAffectation.IsSet");
							// The background depends on whether the current affectation is the
							// same as the demo being affected, mapped to a colour by
							// AffectationToColorConverter.
							frame.SetBinding (VisualElement.BackgroundColorProperty, "CurrentAffectation.IsSameAsDemoToBeAffected", converter: new AffectationToColorConverter ());
						}),

						With (new StackLayout {
							VerticalOptions = LayoutOptions.Center,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Children = {
								With (new Button{
									Text = Localize ("Button_Affect"),
									Margin = new Thickness (10, 0),
									HeightRequest = 50,
									TextColor = Color.White,
									BackgroundColor =  Color.FromRgba(35, 204, 102, 255),
								}, button => {
									// Visibility also depends on the page-level CanAffect, so the
									// button can be hidden even when the kit has no current
									// affectation.
									button.SetBinding (VisualElement.IsVisibleProperty, new Binding ("BindingContext.CanAffect", source: pageRef));
									button.SetBinding (Button.CommandProperty, new Binding ("BindingContext.AffectationCommand", source: pageRef));
									// Unlike the UnAffect button, which passes CurrentAffectation,
									// this passes the card's Kit value to AffectationCommand.
									button.SetBinding (Button.CommandParameterProperty, "Kit");
								}),
							}
						}, layout => {
							Grid.SetRow (layout, 2);
							// The inverse of the current frame's visibility flag.
							layout.SetBinding (VisualElement.IsVisibleProperty, "CurrentAffectation.IsSet", converter: new NotBooleanConverter ());
						}),

						With (new Frame {
							HasShadow = false,
							CornerRadius = 0,
							Padding = new Thickness (5),
							Margin = new Thickness (5, 0),
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Content = new StackLayout {
								Padding = new Thickness (5, 0),
								VerticalOptions = LayoutOptions.FillAndExpand,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Spacing = 0,
								Children = {
									new Label {
										Text = Localize ("Label_NextAffectation"),
										FontSize = Device.GetNamedSize (NamedSize.Micro, typeof (Label)),
										HorizontalTextAlignment = TextAlignment.Center,
									},
								new BoxView {
										HeightRequest = 1,
										BackgroundColor = Color.White,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										Margin = new Thickness(1, 0, 1, 5)
								},
									With (new Label {
										FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
										HorizontalTextAlignment = TextAlignment.Center,
									}, label => label.SetBinding (Label.TextProperty, "NextAffectation.DemoDate", stringFormat: "{0:dd/MM/yyyy - HH:mm}")),
									With (new Label{
										FontSize = Device.GetNamedSize (NamedSize.Micro, typeof (Label)),
										HorizontalTextAlignment = TextAlignment.Center,
									}, label => label.SetBinding (Label.TextProperty, "NextAffectation.DisplayName")),
									With (new Label{
										FontSize = Device.GetNamedSize (NamedSize.Micro, typeof (Label)),
										HorizontalTextAlignment = TextAlignment.Center,
									}, label => label.SetBinding (Label.TextProperty, "NextAffectation.DisplayLocation")),
								}
							},
						}, frame => {
							Grid.SetRow (frame, 3);
							// Shown only when NextAffectation.IsSet is true.
							frame.SetBinding (VisualElement.IsVisibleProperty, "NextAffectation.IsSet");
							frame.SetDynamicResource (VisualElement.BackgroundColorProperty, "Theme3");
						}),
					}
				};
			}

			/// <summary>
			/// Returns the first non-null match for the name, checking each parent in the order
			/// given. Parents that are not BindableObjects, or that have no name scope, are
			/// skipped. It returns null when no parent yields the name.
			/// </summary>
			object FindReference (string name)
			{
				foreach (var parent in parentValues) {
					if (parent is BindableObject bindable) {
						// GetNameScope returns the scope attached to that exact object, which is
						// the one InitializeComponent set on the page.
						var found = NameScope.GetNameScope (bindable)?.FindByName (name);
						if (found != null)
							return found;
					}
				}
				return null;
			}

			static string Localize (string key)
			{
				// Resolves the translated text once, when the card is built, by calling
				// LocExtension with a null service provider. The result is a fixed string, unlike
				// the page's Loc[...] bindings.
				return (string) ((IMarkupExtension) new LocExtension { Text = key }).ProvideValue (null);
			}

			/// <summary>
			/// Runs setup on the item and returns the same item. This lets attached properties and
			/// bindings be set inside an object or collection initializer, where statements are not
			/// allowed.
			/// </summary>
			static T With<T> (T item, Action<T> setup)
			{
				setup (item);
				return item;
			}
		}
    }
}
