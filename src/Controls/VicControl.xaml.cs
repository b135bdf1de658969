using System;
using Syncfusion.SfGauge.XForms;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VicControl : ContentView
	{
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

		public VicControl()
		{
			this.InitializeComponent();

			BindingContextChanged += this.ChallengeControl_BindingContextChanged;

			MessagingCenter.Subscribe<object, CultureChangedMessage>(this, string.Empty, this.OnCultureChanged);
		}

		private void OnCultureChanged(object s, CultureChangedMessage ccm)
		{
			var vm = this.BindingContext as VicViewModel;
			if (vm != null)
			{
				ControlCommentsText.Text = vm.ResolvedTitle;
			}
		}

		private void ChallengeControl_BindingContextChanged(object sender, EventArgs e)
		{
			var vm = this.BindingContext as VicViewModel;
			if (vm != null)
			{
				ControlTitle.Text = $"{vm.Title} - {vm.Target:C0}";
				ControlDoneValue.Text = vm.Turnover.ToString("C0");
				ControlKrdvValue.Text = vm.Forecast.ToString("C0");
				ControlTotalValue.Text = vm.Total.ToString("C0");
				ControlStartValue.Text = vm.StartDate.ToString("dd/MM/yy");
				ControlEndValue.Text = vm.EndDate.ToString("dd/MM/yy");
				ControlRemainsValue.Text = vm.RemainingDaysText;
				ControlCompletionDateValue.Text = vm.CompletionDate?.ToString("dd/MM/yy") ?? "-";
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
				this.ControlBarKrdv.IsVisible = !vm.IsFinished;
				this.ControlBarTotal.IsVisible = !vm.IsFinished;
				this.ControlBarCompletionDate.IsVisible = vm.Status == ChallengeStatus.Succeed && vm.CompletionDate != null;
				switch (vm.Status)
				{
					case ChallengeStatus.Succeed:
						this.ControlGauge.IsVisible = false;
						break;
					case ChallengeStatus.Failed:
						this.ControlGauge.IsVisible = false;
						break;
					default:
						break;
				}
				this.ControlAnimation.IsVisible = vm.Status == ChallengeStatus.Succeed;
			}
		}
	}
}
