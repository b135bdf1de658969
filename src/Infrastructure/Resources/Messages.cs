namespace Victoria.DelegateApp.Portable.Infrastructure.Resources
{
    /// <summary>
    /// Keys of the localised messages; each value is its own resource key.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// A format: the challenge's id gives the key of its name.
        /// </summary>
        public const string Challenge_X = "Challenge_{0}";
        public const string Error_WrongCredentials = "Error_WrongCredentials";
        public const string Error_WrongCredentialsDetails = "Error_WrongCredentialsDetails";
        public const string Message_BetaNotAvailableYet = "Message_BetaNotAvailableYet";
        public const string Message_Iam = "Message_Iam";
        public const string Message_Iwas = "Message_Iwas";
        public const string Message_LandingWelcomeMessage = "Message_LandingWelcomeMessage";
    }
}
