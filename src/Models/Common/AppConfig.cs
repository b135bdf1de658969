/*
 * Holds the API version and the per-country API and identity endpoint constants, a settable server
 * override and storage setting, and per-instance values such as the minimum version to run, a
 * cache invalidation flag, blob paths and the last resource update time. AppState.GetApiBase
 * chooses among FR_API_BASE, BE_API_BASE and DE_API_BASE, or builds its address from ServerBase
 * when that is set.
 */
using System;

namespace Victoria.DelegateApp.Portable.Models.Common
{
    public class AppConfig
    {
        public const string API_Version = "1.0";

        #region Api Bases
        /// <summary>
        /// GetApiBase also returns FR_API_BASE when there is no user context or the context is not
        /// FR, BE or DE.
        /// </summary>
        public const string FR_API_BASE = "https://mobileapi.delegates-fr.example/api";
        public const string FR_API_BASE2 = "https://mobileapi.delegates-fr.example:8444/api";
        public const string FR_API_BASE3 = "http://10.0.2.2:35776/api";

        public const string BE_API_BASE = "https://mobileapi.delegates-be.example/api";
        public const string BE_API_BASE2 = "https://mobileapi.delegates-be.example:8444/api";
        public const string BE_API_BASE3 = "http://10.0.2.2:35776/api";

        public const string DE_API_BASE = "https://mobileapi.delegates-de.example/api";

        public const string AUTHORITY = "https://identity.delegates-fr.example/";
        public const string REFRESH_ENDPOINT = "https://identity.delegates-fr.example/connect/token";

        /// <summary>
        /// Empty: the addresses above. Else the server that answers both the API ("/fr/api", "/be/api", ...) and the
        /// identity token endpoint ("/connect/token"), e.g. "http://127.0.0.1:5000".
        /// </summary>
        public static string ServerBase { get; set; } = "";

        /// <summary>
        /// The blob storage account that AzureStorageRepository uses.
        /// </summary>
        public static string StorageConnectionString { get; set; } = "[KEY]";
        #endregion

        /// <summary>
        /// Unlike the static members above, these belong to each instance; AppState creates one
        /// with every value at its default (0, false, null, DateTime.MinValue).
        /// </summary>
        public int MinVersionToRun { get; set; }
        public bool MustInvalidateCache { get; set; }
        public string NewsBlobPath { get; set; }
        public string ProfileImagePath { get; set; }
        public string IntranetUrl { get; set; }
        public string ArticlePicturePath { get; set; }
        public DateTime LastResourceUpdateDate { get; set; }
    }
}
