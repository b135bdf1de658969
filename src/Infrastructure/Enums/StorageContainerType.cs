namespace Victoria.DelegateApp.Portable.Infrastructure.Enums
{
    /// <summary>
    /// A blob container; the value is also a post media's TypeId.
    /// </summary>
    public enum StorageContainerType : short
    {
        Images = 1
    }
}
