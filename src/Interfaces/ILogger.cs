/*
 * Logging sink with a single method that writes one message.
 */
namespace Victoria.DelegateApp.Portable.Interfaces
{
    public interface ILogger
    {
        void WriteLine(string message);
    }
}
