/*
 * Carries a connected flag, set only through the constructor because its setter is private.
 */
namespace Victoria.DelegateApp.Portable.Infrastructure.Messages
{
    public class ConnectivityChangedMessage
    {
        public bool IsConnected { get; private set; }

        public ConnectivityChangedMessage(bool isConnected)
        {
            IsConnected = isConnected;
        }
    }
}
