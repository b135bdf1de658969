// Stand-in for Xamarin.Essentials (Connectivity, AppInfo, FileSystem, PhoneDialer, Email, Map, Geocoding), written from the app's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DeviceStandIn;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Imitates device features by writing each action as a text line to PhoneScreen and reading
    /// app data, known places and the build from it, while network access changes only through
    /// SetNetworkAccess.
    /// </summary>
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        /// <summary>
        /// Starts as Internet here and changes only when set, whereas Xamarin.Essentials reports
        /// the device's real network state.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// The stopped app's handlers go with it.
        /// </summary>
        internal static void AppStopped() => ConnectivityChanged = null;

        internal static void SetNetworkAccess(NetworkAccess access)
        {
            if (access == NetworkAccess)
                return;
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }

    public static class AppInfo
    {
        private static Version AppVersion =>
            (PhoneScreen.AppAssembly ?? Assembly.GetEntryAssembly())?.GetName().Version ?? new Version(1, 0, 0);

        /// <summary>"major.minor" of the app's assembly version, as a phone shows an app's version; the build is BuildString.</summary>
        public static string VersionString => $"{AppVersion.Major}.{AppVersion.Minor}";

        public static string BuildString => PhoneScreen.Build ?? Math.Max(AppVersion.Build, 0).ToString(CultureInfo.InvariantCulture);
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => PhoneScreen.AppDataDirectory;
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            PhoneScreen.Show($"Dial: {number}");
        }
    }

    public class EmailMessage
    {
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            PhoneScreen.Show($"Mail to: {string.Join(", ", message.To ?? new List<string>())}");
            return Task.CompletedTask;
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class Geocoding
    {
        /// <summary>The locations the device knows for this address (PhoneScreen.KnownPlaces); none for an unknown one.</summary>
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            IEnumerable<Location> found = Enumerable.Empty<Location>();
            if (address != null && PhoneScreen.KnownPlaces.TryGetValue(address, out var place))
                found = new[] { new Location(place.lat, place.lon) };
            return Task.FromResult(found);
        }
    }

    public enum NavigationMode
    {
        None = 0,
        Default = 1,
        Bicycling = 2,
        Driving = 3,
        Transit = 4,
        Walking = 5
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }

        public NavigationMode NavigationMode { get; set; } = NavigationMode.None;
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));
            var line = string.Format(CultureInfo.InvariantCulture, "Map: {0}, {1}", location.Latitude, location.Longitude);
            // Only Name is shown; NavigationMode is ignored here, while Xamarin.Essentials uses it
            // to open directions in the maps app.
            if (!string.IsNullOrEmpty(options?.Name))
                line += $" ({options.Name})";
            PhoneScreen.Show(line);
            return Task.CompletedTask;
        }
    }
}
