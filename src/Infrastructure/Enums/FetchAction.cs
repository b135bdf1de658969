namespace Victoria.DelegateApp.Portable.Infrastructure.Enums
{
    /// <summary>
    /// Why a list is being fetched or changed, so that the receiver replaces, appends or updates.
    /// </summary>
    public enum FetchAction
    {
        Refresh,
        LoadMore,
        Search,
        UpdateItem,
        DeleteItem
    }
}
