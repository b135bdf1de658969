// Stand-in for OneSignal's push client (Com.OneSignal), written from the app's calls.
using System.Collections.Generic;
using System.Linq;
using DeviceStandIn;

namespace Com.OneSignal
{
    public interface IOneSignal
    {
        void SendTag(string key, string value);

        void SendTags(IDictionary<string, string> tags);

        void SetExternalUserId(string externalId);
    }

    public static class OneSignal
    {
        public static IOneSignal Current { get; set; } = new PhonePush();

        /// <summary>The device's push registration: tags and user id are written to the phone's screen.</summary>
        private sealed class PhonePush : IOneSignal
        {
            public void SendTag(string key, string value)
            {
                SendTags(new Dictionary<string, string> { { key, value } });
            }

            public void SendTags(IDictionary<string, string> tags)
            {
                PhoneScreen.Show("Push tags: " + string.Join(", ", tags.Select(t => $"{t.Key}={t.Value}")));
            }

            public void SetExternalUserId(string externalId)
            {
                PhoneScreen.Show($"Push user: {externalId}");
            }
        }
    }
}
