using System;
using System.Threading.Tasks;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    /// <summary>
    /// Key/value cache of objects with an optional absolute expiration. A missing or expired key
    /// reads as default(T).
    /// </summary>
    public interface ICacheManager
    {
        Task<T> GetObjectAsync<T>(string key);

        Task InsertObjectAsync<T>(string key, T obj, DateTimeOffset? absoluteExpiration = null);

        Task RemoveObjectAsync(string key);

        Task<T> GetOrFetchObject<T>(string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null);

        IObservable<T> GetAndFetchLatest<T>(string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null);

        Task FlushAsync();

        Task InvalidateAll();
    }
}
