namespace Victoria.DelegateApp.Portable.Infrastructure.Enums
{
    /// <summary>
    /// A post's TypeId.
    /// </summary>
    public enum PostItemCategory : short
    {
        News = 1,
        Alert = 2,
        Challenge = 3
    }
}
