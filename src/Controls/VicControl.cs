/*
 * Draws a challenge card entirely in code: a title, a circular gauge with a done arc and a second
 * arc from the done value up to the total, caption/value rows for amounts and dates, a separator,
 * a comment line and a looping Lottie animation. The constructor builds this tree first, because
 * every handler and property callback writes into the fields it fills. When the BindingContext
 * becomes a VicViewModel, the card is filled from it and parts are shown or hidden by challenge
 * status. A culture-change message refreshes only the comment line, and MainColor and SubColor
 * recolour the two arcs.
 */
using System;
using System.Reactive.Linq;
using Lottie.Forms;
using Syncfusion.SfGauge.XForms;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Extensions;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Controls
{
	/// <summary>
	/// VIC图表
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VicControl : ContentView
	{
		private Label ControlTitle;
		private Image ControlCenteredImage;
		private Label ControlChallengeNameText;
		private Scale ControlScale;
		private RangePointer ControlPointerDone;
		private RangePointer ControlPointerTotal;
		private SfCircularGauge ControlGauge;
		private Label ControlDoneValue;
		private Label ControlKrdvValue;
		private Label ControlTotalValue;
		private Label ControlCompletionDateValue;
		private Label ControlStartValue;
		private Label ControlEndValue;
		private Label ControlRemainsValue;
		private StackLayout ControlBarKrdv;
		private StackLayout ControlBarTotal;
		private StackLayout ControlBarCompletionDate;
		private Label ControlCommentsText;
		private AnimationView ControlAnimation;

		/// <summary>
		/// Changing MainColor sets the done arc's Color directly, over the ThemeStrong colour it
		/// was given at construction.
		/// </summary>
		public static readonly BindableProperty MainColorProperty = BindableProperty.Create(nameof(MainColor), typeof(Color), typeof(VicControl), null, BindingMode.TwoWay, null, MainColorPropertyChanged);

		public Color MainColor
		{
			get { return (Color)GetValue(MainColorProperty); }
			set { SetValue(MainColorProperty, value); }
		}

		private static void MainColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as VicControl).ControlPointerDone.Color = (Color)newValue;
		}

		public static readonly BindableProperty SubColorProperty = BindableProperty.Create(nameof(SubColor), typeof(Color), typeof(VicControl), null, BindingMode.TwoWay, null, SubColorPropertyChanged);

		public Color SubColor
		{
			get { return (Color)GetValue(SubColorProperty); }
			set { SetValue(SubColorProperty, value); }
		}

		private static void SubColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as VicControl).ControlPointerTotal.Color = (Color)newValue;
		}

		#region - Constructors -
		public VicControl()
		{
			this.InitializeComponent();

			BindingContextChanged += this.VicControl_BindingContextChanged;

			// Listens for CultureChangedMessage from any sender with an empty message name, with
			// this control as the subscriber.
			MessagingCenter.Subscribe<object, CultureChangedMessage>(this, string.Empty, this.OnCultureChanged);
		}
		#endregion

		/// <summary>
		/// In the outer grid, column 1 is three times as wide as column 0. Row 0 fits the title,
		/// rows 1 and 2 are 40 high, row 3 is a 1-high separator and row 4 a 20-high comment line.
		/// The gauge stack fills the left of rows 1–2 and the two bar grids their right, and the
		/// animation, added last, spans all rows on top.
		/// </summary>
		private void InitializeComponent()
		{
			Resources = new ResourceDictionary { MergedWith = typeof(Resources) };

			var frame = new Frame
			{
				CornerRadius = 10f,
				Margin = new Thickness(10, 7),
				Padding = new Thickness(5),
				BackgroundColor = Color.White
			};

			var layout = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ColumnSpacing = 5,
				RowSpacing = 5
			};
			layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
			layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
			layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
			layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

			// Title
			ControlTitle = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 18
			};
			ControlTitle.SetDynamicResource(Label.TextColorProperty, "ThemeStrong");
			Grid.SetRow(ControlTitle, 0);
			Grid.SetColumnSpan(ControlTitle, 2);
			layout.Children.Add(ControlTitle);

			// Centered image
			ControlCenteredImage = new Image
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(ControlCenteredImage, 1);
			Grid.SetColumn(ControlCenteredImage, 0);
			Grid.SetRowSpan(ControlCenteredImage, 2);
			layout.Children.Add(ControlCenteredImage);

			// Challenge name
			ControlChallengeNameText = new Label
			{
				Text = "",
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = GetStaticResource("HumanRegulatFont") as string,
				FontSize = 18
			};
			Grid.SetRow(ControlChallengeNameText, 1);
			Grid.SetColumn(ControlChallengeNameText, 0);
			Grid.SetRowSpan(ControlChallengeNameText, 2);
			layout.Children.Add(ControlChallengeNameText);

			// Gauge
			ControlScale = new Scale
			{
				RimColor = Color.LightGray,
				RadiusFactor = 1,
				StartAngle = 270,
				SweepAngle = 360,
				StartValue = 0,
				RimThickness = 5,
				EndValue = 1000,
				ShowLabels = false,
				ShowRim = true,
				ShowTicks = false
			};
			ControlPointerDone = CreateRangePointer("ThemeStrong");
			ControlScale.Pointers.Add(ControlPointerDone);
			ControlPointerTotal = CreateRangePointer("Theme1");
			ControlScale.Pointers.Add(ControlPointerTotal);

			ControlGauge = new SfCircularGauge
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(5)
			};
			ControlGauge.Scales.Add(ControlScale);
			Grid.SetRow(ControlGauge, 1);
			Grid.SetColumn(ControlGauge, 0);
			Grid.SetRowSpan(ControlGauge, 2);
			layout.Children.Add(ControlGauge);

			// Amounts
			var amountsGrid = CreateBarsGrid(1);

			ControlDoneValue = CreateValueLabel();
			var doneBar = CreateValueBar("Cash_Done", ControlDoneValue);
			Grid.SetColumn(doneBar, 0);
			amountsGrid.Children.Add(doneBar);

			ControlKrdvValue = CreateValueLabel();
			ControlBarKrdv = CreateValueBar("Cash_Forecast", ControlKrdvValue);
			Grid.SetColumn(ControlBarKrdv, 1);
			amountsGrid.Children.Add(ControlBarKrdv);

			ControlTotalValue = CreateValueLabel();
			ControlBarTotal = CreateValueBar("Cash_Total", ControlTotalValue);
			Grid.SetColumn(ControlBarTotal, 2);
			amountsGrid.Children.Add(ControlBarTotal);

			ControlCompletionDateValue = CreateValueLabel();
			ControlBarCompletionDate = CreateValueBar("Label_Completion", ControlCompletionDateValue);
			Grid.SetColumn(ControlBarCompletionDate, 1);
			Grid.SetColumnSpan(ControlBarCompletionDate, 2);
			amountsGrid.Children.Add(ControlBarCompletionDate);

			layout.Children.Add(amountsGrid);

			// Dates
			var datesGrid = CreateBarsGrid(2);

			ControlStartValue = CreateValueLabel();
			var startBar = CreateValueBar("Label_StarDate", ControlStartValue);
			Grid.SetColumn(startBar, 0);
			datesGrid.Children.Add(startBar);

			ControlEndValue = CreateValueLabel();
			var endBar = CreateValueBar("Label_EndDate", ControlEndValue);
			Grid.SetColumn(endBar, 1);
			datesGrid.Children.Add(endBar);

			ControlRemainsValue = CreateValueLabel();
			var remainsBar = CreateValueBar("Label_Remains", ControlRemainsValue);
			Grid.SetColumn(remainsBar, 2);
			datesGrid.Children.Add(remainsBar);

			layout.Children.Add(datesGrid);

			// Separator
			var separator = new BoxView();
			separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "Text5");
			if (Device.RuntimePlatform == Device.Android)
				separator.Margin = new Thickness(16, 0, 16, 0);
			else if (Device.RuntimePlatform == Device.iOS)
				separator.Margin = new Thickness(15, 0, 15, 0);
			else
				separator.Margin = new Thickness(0);
			Grid.SetRow(separator, 3);
			Grid.SetColumnSpan(separator, 2);
			layout.Children.Add(separator);

			// Comments
			ControlCommentsText = new Label
			{
				Text = "",
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = 12
			};
			Grid.SetRow(ControlCommentsText, 4);
			Grid.SetColumn(ControlCommentsText, 0);
			Grid.SetColumnSpan(ControlCommentsText, 2);
			layout.Children.Add(ControlCommentsText);

			// Animation
			ControlAnimation = new AnimationView
			{
				Animation = "lottie_fireworks.json",
				Loop = true,
				AutoPlay = true,
				HeightRequest = 100,
				WidthRequest = 600,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRowSpan(ControlAnimation, 5);
			Grid.SetColumnSpan(ControlAnimation, 2);
			layout.Children.Add(ControlAnimation);

			frame.Content = layout;
			Content = frame;
		}

		private static RangePointer CreateRangePointer(string colorKey)
		{
			var pointer = new RangePointer
			{
				RangeStart = 0,
				Value = 0,
				Offset = 1,
				Thickness = 5,
				RangeCap = RangeCap.Start,
				EnableAnimation = true
			};
			pointer.SetDynamicResource(Pointer.ColorProperty, colorKey);
			return pointer;
		}

		/// <summary>
		/// Three equal columns placed in column 1 of the outer grid at the given row: row 1 holds
		/// the amounts and row 2 the dates.
		/// </summary>
		private static Grid CreateBarsGrid(int row)
		{
			var grid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(5, 0),
				ColumnSpacing = 5
			};
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			Grid.SetColumn(grid, 1);
			Grid.SetRow(grid, row);
			return grid;
		}

		/// <summary>
		/// The caption is localised once, when the card is built; OnCultureChanged does not update
		/// it.
		/// </summary>
		private static StackLayout CreateValueBar(string captionKey, Label valueLabel)
		{
			var caption = new Label
			{
				Text = Localize(captionKey),
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
			};
			caption.SetDynamicResource(Label.TextColorProperty, "Text1");

			var bar = new StackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center
			};
			bar.Children.Add(caption);
			bar.Children.Add(valueLabel);
			return bar;
		}

		private static Label CreateValueLabel()
		{
			var label = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
				Margin = new Thickness(0, -5, 0, 0)
			};
			label.SetDynamicResource(Label.TextColorProperty, "ThemeStrong");
			return label;
		}

		private static string Localize(string key)
		{
			return (string)((IMarkupExtension)new LocExtension { Text = key }).ProvideValue(null);
		}

		/// <summary>
		/// Looks in the control's own resources first (merged with the Resources type), then in the
		/// application's, and returns null when neither has the key.
		/// </summary>
		private object GetStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}

		private void OnCultureChanged(object s, CultureChangedMessage ccm)
		{
			var vm = this.BindingContext as VicViewModel;
			if (vm != null)
			{
				// Only the comment is refreshed; amounts and dates keep the formatting of the
				// culture in force when they were bound.
				ControlCommentsText.Text = vm.ResolvedTitle;
			}
		}

		private void VicControl_BindingContextChanged(object sender, EventArgs e)
		{
			var vm = this.BindingContext as VicViewModel;
			if (vm != null)
			{
				// C0 is currency with no decimals in the current culture; for example, a Target of
				// 1500 under en-US shows as $1,500.
				ControlTitle.Text = $"{vm.Title} - {vm.Target:C0}";
				ControlDoneValue.Text = vm.Turnover.ToString("C0");
				ControlKrdvValue.Text = vm.Forecast.ToString("C0");
				ControlTotalValue.Text = vm.Total.ToString("C0");
				// The slash in these formats becomes the current culture's date separator, while
				// the order stays day, month, two-digit year.
				ControlStartValue.Text = vm.StartDate.ToString("dd/MM/yy");
				ControlEndValue.Text = vm.EndDate.ToString("dd/MM/yy");
				ControlRemainsValue.Text = vm.RemainingDaysText;
				ControlCompletionDateValue.Text = vm.CompletionDate?.ToString("dd/MM/yy") ?? "-";
				// The scale runs from 0 to Target, so the arcs are in Target's units. With Target
				// 1000, done 400 and total 700, the done arc covers 40% of the circle and the
				// total arc the next 30%.
				this.ControlScale.EndValue = vm.Target;
				ControlPointerDone.RangeStart = 0;
				ControlPointerDone.Value = vm.ResolvedDone;
				ControlPointerTotal.RangeStart = vm.ResolvedDone;
				ControlPointerTotal.Value = vm.ResolvedTotal;
				ControlCommentsText.Text = vm.ResolvedTitle;
				ControlChallengeNameText.Text = vm.ShortName;
				if (string.IsNullOrEmpty(vm.Image))
				{
					this.ControlCenteredImage.IsVisible = false;
				}
				else
				{
					this.ControlCenteredImage.IsVisible = true;
					this.ControlCenteredImage.Source = ImageSource.FromFile(vm.Image);
				}
				// Forecast and total are shown only while the challenge is not finished, and the
				// completion date only on success with a known date.
				this.ControlBarKrdv.IsVisible = !vm.IsFinished;
				this.ControlBarTotal.IsVisible = !vm.IsFinished;
				this.ControlBarCompletionDate.IsVisible = vm.Status == ChallengeStatus.Succeed && vm.CompletionDate != null;
				// The gauge stays visible only while the challenge has neither succeeded nor
				// failed, and the fireworks show only on success.
				switch (vm.Status)
				{
					case ChallengeStatus.Succeed:
						this.ControlGauge.IsVisible = false;
						break;
					case ChallengeStatus.Failed:
						this.ControlGauge.IsVisible = false;
						break;
					default:
						this.ControlGauge.IsVisible = true;
						break;
				}
				this.ControlAnimation.IsVisible = vm.Status == ChallengeStatus.Succeed;
			}
		}
	}
}
