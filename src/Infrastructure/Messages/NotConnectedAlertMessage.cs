namespace Victoria.DelegateApp.Portable.Infrastructure.Messages
{
    /// <summary>
    /// Sent when a service needed the network and the device is offline.
    /// </summary>
    public class NotConnectedAlertMessage
    {
    }
}
