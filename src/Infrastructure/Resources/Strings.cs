/*
 * Resource keys for dialog texts: generic Cancel, Yes and No answers, edit and delete labels for
 * posts and comments, and confirmation messages. Because each value equals its name, a resx entry
 * must exist under that exact string. A missing key reads as null through LocalizedResources'
 * indexer.
 */
namespace Victoria.DelegateApp.Portable.Infrastructure.Resources
{
    /// <summary>
    /// Keys of the localised labels; each value is its own resource key.
    /// </summary>
    public static class Strings
    {
        public const string Global_Cancel = "Global_Cancel";
        public const string Global_No = "Global_No";
        public const string Global_Yes = "Global_Yes";
        public const string Label_DeleteComment = "Label_DeleteComment";
        public const string Label_DeletePost = "Label_DeletePost";
        public const string Label_EditComment = "Label_EditComment";
        public const string Label_EditPost = "Label_EditPost";
        /// <summary>
        /// These Message_ keys sit here beside the labels, not in Messages.
        /// </summary>
        public const string Message_CommentDeletionConfirmation = "Message_CommentDeletionConfirmation";
        public const string Message_DeletionAlert = "Message_DeletionAlert";
        public const string Message_PostDeletionConfirmation = "Message_PostDeletionConfirmation";
        public const string Message_WhatDoYouWantToDo = "Message_WhatDoYouWantToDo";
    }
}
