namespace Victoria.DelegateApp.Portable.Interfaces
{
    /// <summary>
    /// The identity server's API. Token calls go through ApiRepository's own identity client, so
    /// nothing is declared here.
    /// </summary>
    public interface IIdentityApi
    {
    }
}
