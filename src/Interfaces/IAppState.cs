/*
 * Shared, settable app state: connectivity, settings, config, signed-in user and target choices,
 * plus the API base string.
 */
using System.Collections.Generic;

using Victoria.DelegateApp.Portable.Models.Common;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    public interface IAppState
    {
        bool IsConnected { get; set; }
        UserSettings UserSettings { get; set; }
        AppConfig AppConfig { get; set; }
        IUserInfo UserInfo { get; set; }
        List<TargetChoice> TargetChoices { get; set; }

        string GetApiBase();
    }
}
