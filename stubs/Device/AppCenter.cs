// Stand-in for App Center's crash reporting (Microsoft.AppCenter.Crashes), written from the app's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceStandIn;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>Reports a handled error: written to the phone's screen with its properties.</summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var line = $"Error: {exception?.Message}";
            if (properties != null && properties.Count > 0)
                line += " (" + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + ")";
            PhoneScreen.Show(line);
        }
    }
}
