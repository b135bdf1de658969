namespace Victoria.DelegateApp.Portable.Infrastructure.Enums
{
    /// <summary>
    /// The values are the CommandParameter of the catalog page's view mode buttons.
    /// </summary>
    public enum CatalogViewMode : short
    {
        Listing = 0,
        OneByOne = 1
    }
}
