/*
 * Holds the user's refresh, identity and access token strings, with an optional expiration time;
 * it contains no logic.
 */
using System;

namespace Victoria.DelegateApp.Portable.Models.Common
{
    public class UserTokens
    {
        public string RefreshToken { get; set; }
        public string IdentityToken { get; set; }
        public string AccessToken { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }
}
