/*
 * Implements ILogger with Debug.WriteLine, which release builds leave out.
 */
using System.Diagnostics;

using Victoria.DelegateApp.Portable.Interfaces;

namespace Victoria.DelegateApp.Portable.Services
{
    public class Logger : ILogger
    {
        public void WriteLine(string message)
        {
            Debug.WriteLine(message);
        }
    }
}
