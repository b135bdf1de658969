/*
 * Builds the dashboard's tab strip from the bound DashboardViewModel and reports tab taps back to
 * it. Whenever the binding context becomes a DashboardViewModel, the tabs are rebuilt: every user
 * gets Challenges, and users who are not a company also get Wallet and Roadmap, plus Vics when
 * IsPerformingVics is true. Each tab and its page share the same view model. The tap handler
 * attached in the constructor stays live until Dispose detaches it.
 */
using System;
using Syncfusion.XForms.TabView;
using Victoria.DelegateApp.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Victoria.DelegateApp.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : IDisposable
    {
        #region Constructors

        public DashboardPage()
        {
            InitializeComponent();
            // Attached once per page instance; Dispose is the only place it is removed.
            DashboardTabView.TabItemTapped += DashboardTabView_TabItemTapped;
        }

        #endregion
        
        #region Functions

        /// <summary>
        /// Ignores taps while the binding context is anything other than a DashboardViewModel.
        /// </summary>
        private void DashboardTabView_TabItemTapped(object sender, TabItemTappedEventArgs e)
        {
            if (BindingContext is DashboardViewModel vm)
            {
                // The AutomationId values set below ("ChallengesTab", "WalletTab", "StepsTab",
                // "VicsTab") are what the view model receives as the tab name.
                vm.SelectedTabName = e.TabItem.AutomationId;
            }
        }
        #endregion

        #region Overridden Functions

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is DashboardViewModel vm)
            {
                // The header count matches the number of tabs added below, for example a
                // non-company user performing Vics gets Challenges, Wallet, Roadmap and Vics, so
                // 4.
                if (vm.IsCompany)
                {
                    DashboardTabView.VisibleHeaderCount = 1;
                }
                else
                {
                    if (vm.IsPerformingVics)
                    {
                        DashboardTabView.VisibleHeaderCount = 4;
                    }
                    else
                    {
                        DashboardTabView.VisibleHeaderCount = 3;
                    }
                }
                // The binding context can change more than once, so old tabs are removed first to
                // avoid duplicates.
                DashboardTabView.Items.Clear();
                // The cast throws if this resource is not an OnPlatform<string>.
                var titleFont = (OnPlatform<string>)Application.Current.Resources["OpenSansFont"];

                //Challenges
                DashboardTabView.Items.Add(new Syncfusion.XForms.TabView.SfTabItem
                {
                    AutomationId = "ChallengesTab",
                    BindingContext = vm,
                    Title = vm.Loc["Page_Challenges"],
                    TitleFontFamily = titleFont,
                    SelectionColor = Color.Black,
                    TitleFontSize = 13,
                    Content = new DashboardChallengesPage{BindingContext = vm}
                });
                // A company user gets only the Challenges tab.
                if (!vm.IsCompany)
                {
                    //Wallet
                    DashboardTabView.Items.Add(new Syncfusion.XForms.TabView.SfTabItem
                    {
                        AutomationId = "WalletTab",
                        BindingContext = vm,
                        Title = vm.Loc["Page_Wallet"],
                        TitleFontFamily = titleFont,
                        SelectionColor = Color.Black,
                        TitleFontSize = 13,
                        Content = new DashboardWalletPage{BindingContext = vm}
                    });
                    //Roadmap
                    DashboardTabView.Items.Add(new Syncfusion.XForms.TabView.SfTabItem
                    {
                        AutomationId = "StepsTab",
                        BindingContext = vm,
                        Title = vm.Loc["Page_Roadmap"],
                        TitleFontFamily = titleFont,
                        SelectionColor = Color.Black,
                        TitleFontSize = 13,
                        Content = new DashboardStepsPage{BindingContext = vm}
                    });
                    //Vics
                    if (vm.IsPerformingVics)
                    {
                        // This fourth tab is added under the same condition that set
                        // VisibleHeaderCount to 4.
                        DashboardTabView.Items.Add(new Syncfusion.XForms.TabView.SfTabItem
                        {
                            AutomationId = "VicsTab",
                            BindingContext = vm,
                            Title = vm.Loc["Page_Vics"],
                            TitleFontFamily = titleFont,
                            SelectionColor = Color.Black,
                            TitleFontSize = 13,
                            Content = new DashboardVicsPage{BindingContext = vm}
                        });
                    }
                }
            }
        }

        #endregion

        #region Disposable

        public void Dispose()
        {
            // After this, taps on the tab view no longer update SelectedTabName.
            DashboardTabView.TabItemTapped -= DashboardTabView_TabItemTapped;
        }

        #endregion
    }
}
