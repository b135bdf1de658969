using System.Collections.Generic;

namespace Victoria.DelegateApp.Portable.Infrastructure.Interfaces
{
    /// <summary>
    /// Analytics: the device registers its tracker with DependencyService.
    /// </summary>
    public interface IEventTracker
    {
        void SetScreenName(string screenName);

        void SetUserId(string userId, string context);

        void SendEvent(string eventName, Dictionary<string, string> properties);

        void SendEvent(string eventName, string propertyName, string propertyValue);
    }
}
