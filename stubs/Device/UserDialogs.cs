// Stand-in for Acr.UserDialogs (toast, loading, action sheet), written from the app's calls.
using System;
using System.Collections.Generic;
using DeviceStandIn;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Clear = 0
    }

    public enum ToastPosition
    {
        Bottom = 0,
        Top = 1
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);

        public ToastPosition Position { get; set; }

        public Color MessageTextColor { get; set; } = Color.Default;

        public Color BackgroundColor { get; set; } = Color.Default;
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; set; }

        public Action Action { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }

        public ActionSheetOption Cancel { get; set; }

        public ActionSheetOption Destructive { get; set; }

        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();

        public bool UseBottomSheet { get; set; }
    }

    public interface IUserDialogs
    {
        void ActionSheet(ActionSheetConfig config);

        void ShowLoading(string title = null, MaskType? maskType = null);

        void HideLoading();

        void Toast(ToastConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new PhoneUserDialogs();

        /// <summary>The dialogs drawn on the phone's screen (DeviceStandIn.PhoneScreen).</summary>
        private sealed class PhoneUserDialogs : IUserDialogs
        {
            public void ActionSheet(ActionSheetConfig config)
            {
                if (config == null)
                    throw new ArgumentNullException(nameof(config));
                PhoneScreen.ShowSheet(config);
            }

            public void ShowLoading(string title = null, MaskType? maskType = null)
            {
                // The mask type is ignored, unlike Acr.UserDialogs, which uses it to choose how
                // the screen behind the loading dialog is covered.
                PhoneScreen.SetLoading(title);
            }

            public void HideLoading()
            {
                PhoneScreen.ClearLoading();
            }

            public void Toast(ToastConfig config)
            {
                if (config == null)
                    throw new ArgumentNullException(nameof(config));
                // Only the message is printed; Duration, Position and the colors are ignored,
                // unlike Acr.UserDialogs.
                PhoneScreen.Show($"Toast: {config.Message}");
            }
        }
    }
}
