/*
 * Gives the current LocalizedResources and a key-to-string indexer.
 */
using Victoria.DelegateApp.Portable.Infrastructure;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    public interface ILocalisationManager
    {
        LocalizedResources Loc { get; }

        string this[string key] { get; }
    }
}
