using System;
using Victoria.DelegateApp.Portable;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Victoria.DelegateApp.Portable.Infrastructure.Extensions;
using ListView = Syncfusion.ListView.XForms.SfListView;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Victoria.DelegateApp.Portable.Models;

namespace Victoria.DelegateApp.Portable.Views
{
	public partial class AffectationDetailPage : ContentPage
	{
		private sealed partial class AffectationTemplate
		{
			internal object LoadDataTemplate ()
			{
				var pageRef = FindReference ("AffectationDetailPageRef");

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
										button.SetBinding (Button.CommandProperty, new Binding ("BindingContext.UnaffectationCommand", source: pageRef));
										button.SetBinding (Button.CommandParameterProperty, "CurrentAffectation");
									}),
								}
							},
						}, frame => {
							Grid.SetRow (frame, 2);
							frame.SetBinding (VisualElement.IsVisibleProperty, "CurrentAffectation.IsSet");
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
									button.SetBinding (VisualElement.IsVisibleProperty, new Binding ("BindingContext.CanAffect", source: pageRef));
									button.SetBinding (Button.CommandProperty, new Binding ("BindingContext.AffectationCommand", source: pageRef));
									button.SetBinding (Button.CommandParameterProperty, "Kit");
								}),
							}
						}, layout => {
							Grid.SetRow (layout, 2);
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
							frame.SetBinding (VisualElement.IsVisibleProperty, "NextAffectation.IsSet");
							frame.SetDynamicResource (VisualElement.BackgroundColorProperty, "Theme3");
						}),
					}
				};
			}

			object FindReference (string name)
			{
				foreach (var parent in parentValues) {
					if (parent is BindableObject bindable) {
						var found = NameScope.GetNameScope (bindable)?.FindByName (name);
						if (found != null)
							return found;
					}
				}
				return null;
			}

			static string Localize (string key)
			{
				return (string) ((IMarkupExtension) new LocExtension { Text = key }).ProvideValue (null);
			}

			static T With<T> (T item, Action<T> setup)
			{
				setup (item);
				return item;
			}
		}
	}
}
