namespace Victoria.DelegateApp.Portable.Infrastructure.Enums
{
    /// <summary>
    /// Names of the navigation pages and of the dashboard's tabs (their AutomationId), used
    /// through nameof or ToString.
    /// </summary>
    public enum PageNames
    {
        StartupPage,
        MasterPage,
        NavigationPage,
        LandingPage,
        DashboardPage,
        ChallengesTab,
        WalletTab,
        StepsTab,
        VicsTab
    }
}
