namespace Victoria.DelegateApp.Portable.Infrastructure.Messages
{
    /// <summary>
    /// Sent when the user's language (a two-letter code: fr, nl, de) changes.
    /// </summary>
    public class CultureChangedMessage
    {
        public string Language { get; private set; }

        public CultureChangedMessage(string language)
        {
            Language = language;
        }
    }
}
