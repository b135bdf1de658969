// Stand-in for the phone's screen and hardware: the one place where the device services below show what a phone would show, and where the phone stand-in answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using Xamarin.Essentials;

namespace DeviceStandIn
{
    /// <summary>
    /// What the device shows or does, for the phone stand-in to print and answer. Everything runs on the
    /// caller's thread and events fire synchronously.
    /// </summary>
    public static class PhoneScreen
    {
        /// <summary>Raised for every line the device shows (toasts, loading, dialer, mail, map, push, errors, sheets, photos).</summary>
        public static event Action<string> Shown;

        public static void Show(string line)
        {
            Shown?.Invoke(line);
        }

        #region Action sheet

        /// <summary>The action sheet waiting for an answer, or null.</summary>
        public static ActionSheetConfig PendingSheet { get; set; }

        /// <summary>The texts of the pending sheet's buttons: options, then destructive, then cancel.</summary>
        public static IReadOnlyList<string> PendingSheetButtons =>
            PendingSheet == null ? new string[0] : SheetButtons(PendingSheet).Select(o => o.Text).ToArray();

        internal static void ShowSheet(ActionSheetConfig config)
        {
            PendingSheet = config;
            var buttons = SheetButtons(config).Select(o => o.Text);
            Show($"Action sheet: {config.Title} | {string.Join(" | ", buttons)}");
        }

        /// <summary>
        /// Taps the pending sheet's button showing <paramref name="text"/> (exact text first, then ignoring case):
        /// the sheet closes, then the button's action runs. False when no sheet is open or no button matches.
        /// </summary>
        public static bool Choose(string text)
        {
            var sheet = PendingSheet;
            if (sheet == null || text == null)
                return false;

            var buttons = SheetButtons(sheet).ToList();
            var chosen = buttons.FirstOrDefault(o => o.Text == text)
                ?? buttons.FirstOrDefault(o => string.Equals(o.Text?.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase));
            if (chosen == null)
                return false;

            PendingSheet = null;
            chosen.Action?.Invoke();
            return true;
        }

        private static IEnumerable<ActionSheetOption> SheetButtons(ActionSheetConfig config)
        {
            foreach (var option in config.Options)
                yield return option;
            if (config.Destructive != null)
                yield return config.Destructive;
            if (config.Cancel != null)
                yield return config.Cancel;
        }

        #endregion

        #region Loading

        public static bool IsLoading { get; private set; }

        public static string LoadingText { get; private set; }

        internal static void SetLoading(string text)
        {
            IsLoading = true;
            LoadingText = text;
            Show($"Loading: {text}");
        }

        internal static void ClearLoading()
        {
            IsLoading = false;
            LoadingText = null;
        }

        /// <summary>The app was stopped (e.g. a restart): its open sheet and loading overlay go with it.</summary>
        public static void AppStopped()
        {
            Connectivity.AppStopped();
            PendingSheet = null;
            ClearLoading();
        }

        #endregion

        #region Photos

        /// <summary>The file the user picks or shoots next (the phone's `photo PATH`); used once. Null: the user cancels.</summary>
        public static string NextPhotoPath { get; set; }

        #endregion

        #region Network

        public static bool IsOnline => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>Switches the network on (Internet) or off (None); ConnectivityChanged is raised when that changes the access.</summary>
        public static void SetOnline(bool online)
        {
            Connectivity.SetNetworkAccess(online ? NetworkAccess.Internet : NetworkAccess.None);
        }

        #endregion

        #region App and storage

        /// <summary>The installed app's assembly, source of AppInfo. Null: the process's entry assembly.</summary>
        public static Assembly AppAssembly { get; set; }

        /// <summary>The build number AppInfo.BuildString gives. Null: the app assembly version's Build.</summary>
        public static string Build { get; set; }

        private static string appDataDirectory;

        /// <summary>The app's private storage folder (FileSystem.AppDataDirectory); created when read.</summary>
        public static string AppDataDirectory
        {
            get
            {
                if (appDataDirectory == null)
                    appDataDirectory = Path.Combine(Path.GetTempPath(), "DeviceStandIn", "AppData");
                Directory.CreateDirectory(appDataDirectory);
                return appDataDirectory;
            }
            set => appDataDirectory = value;
        }

        #endregion

        #region Places

        /// <summary>
        /// The places the geocoder knows, by address text as the app composes it (case and runs of spaces ignored).
        /// </summary>
        public static Dictionary<string, (double lat, double lon)> KnownPlaces { get; } =
            new Dictionary<string, (double lat, double lon)>(new AddressComparer());

        private sealed class AddressComparer : IEqualityComparer<string>
        {
            private static string Normalize(string address) =>
                Regex.Replace(address ?? "", @"\s+", " ").Trim().ToUpperInvariant();

            public bool Equals(string x, string y) => Normalize(x) == Normalize(y);

            public int GetHashCode(string obj) => Normalize(obj).GetHashCode();
        }

        #endregion
    }
}
