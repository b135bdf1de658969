/*
 * Holds the signed-in user's identity, login state, tokens and all profiles available to the user,
 * plus the one currently selected. AppState reads Current to choose the API address.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Victoria.DelegateApp.Portable.Interfaces;

namespace Victoria.DelegateApp.Portable.Models.Common
{
    public class UserInfo : IUserInfo
    {
        public string UserName { get; set; }
        public string UserId { get; set; }
        public string LoginUserId { get; set; }
        public bool IsSupport { get; set; }
        public bool IsLoaded { get; set; }
        public DateTime LastLoginDate { get; set; }
        public UserTokens Tokens { get; set; }
        public IList<UserContext> UserContexts { get; set; }
        public UserContext Current { get; set; }


        public UserInfo()
        {

        }

        public void SetCurrentUserContext(string userId)
        {
            UserId = userId;
            // UserId is assigned even when no profile matches. In that case Current becomes null,
            // and GetApiBase then falls back to the FR address. A null UserContexts makes
            // FirstOrDefault throw ArgumentNullException.
            Current = UserContexts.FirstOrDefault(f => f.UserId == UserId);
        }
    }
}
