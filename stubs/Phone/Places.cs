// Stand-in for what the phone's geocoder knows: the places listed in places.csv beside the phone, loaded once.
using System;
using System.Globalization;
using System.IO;
using DeviceStandIn;

namespace Phone
{
    static class Places
    {
        static readonly object Gate = new object();
        static bool _loaded;

        /// <summary>
        /// Fills PhoneScreen.KnownPlaces from places.csv (address;latitude;longitude, # starts a comment line).
        /// </summary>
        public static void Load()
        {
            lock (Gate)
            {
                if (_loaded) return;
                _loaded = true;
                var path = Path.Combine(AppContext.BaseDirectory, "places.csv");
                if (!File.Exists(path)) path = Path.Combine(Path.GetDirectoryName(typeof(Places).Assembly.Location), "places.csv");
                if (!File.Exists(path)) return;
                foreach (var line in File.ReadLines(path))
                {
                    var parts = line.Split(';');
                    if (line.StartsWith("#") || parts.Length != 3) continue;
                    PhoneScreen.KnownPlaces[parts[0]] = (double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
