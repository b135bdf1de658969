/*
 * The signed-in user: identity, login data, tokens and a list of contexts with one Current
 * context.
 */
using System;
using System.Collections.Generic;

using Victoria.DelegateApp.Portable.Models.Common;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    public interface IUserInfo
    {
        string UserName { get; set; }
        string UserId { get; set; }
        string LoginUserId { get; set; }
        bool IsSupport { get; set; }
        bool IsLoaded { get; set; }
        DateTime LastLoginDate { get; set; }
        UserTokens Tokens { get; set; }
        IList<UserContext> UserContexts { get; set; }
        /// <summary>
        /// Current is settable directly as well as through SetCurrentUserContext, which selects by
        /// user id.
        /// </summary>
        UserContext Current { get; set; }

        void SetCurrentUserContext(string userId);
    }
}
