/*
 * Image base names, an off and an on variant for each of three roles: Delegate, Cdg and Rs.
 */
namespace Victoria.DelegateApp.Portable.Infrastructure.Resources
{
    /// <summary>
    /// Base names of the images (without extension).
    /// </summary>
    public static class Icons
    {
        /// <summary>
        /// Each pair shares a role prefix and differs only in its _off or _on suffix.
        /// </summary>
        public const string DelegateOff = "icon_delegate_off";
        public const string DelegateOn = "icon_delegate_on";
        public const string CdgOff = "icon_cdg_off";
        public const string CdgOn = "icon_cdg_on";
        public const string RsOff = "icon_rs_off";
        public const string RsOn = "icon_rs_on";
    }
}
