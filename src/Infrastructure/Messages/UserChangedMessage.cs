using Victoria.DelegateApp.Portable.Interfaces;

namespace Victoria.DelegateApp.Portable.Infrastructure.Messages
{
    /// <summary>
    /// Sent when the user or the user's current context has changed.
    /// </summary>
    public class UserChangedMessage
    {
        public IUserInfo UserInfo { get; private set; }

        public UserChangedMessage(IUserInfo userInfo)
        {
            UserInfo = userInfo;
        }
    }
}
