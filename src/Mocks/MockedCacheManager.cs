using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Victoria.DelegateApp.Portable.Interfaces;

namespace Victoria.DelegateApp.Portable.Mocks
{
    public class MockedCacheManager : ICacheManager
    {
        public Dictionary<string, object> Cache { get; set; } = new Dictionary<string, object>();

        public async Task<T> GetObjectAsync<T>(string key)
        {
            try
            {
                // A missing key (KeyNotFoundException) and a stored value of another type
                // (InvalidCastException) both land in the catch, so callers get default(T) rather
                // than an exception.
                return (T)Cache[key];
            }
            catch (Exception)
            {
                return default(T);
            }
        } 

        public async Task InsertObjectAsync<T>(string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            // Inserting under an existing key overwrites the old value instead of throwing as
            // Dictionary.Add would.
            if(Cache.ContainsKey(key))
            {
                Cache[key] = value;
            }
            else
            {
                Cache.Add(key, value);
            }
        }

        public async Task RemoveObjectAsync(string key)
        {
            if(Cache.ContainsKey(key))
            {
                Cache.Remove(key);
            }
        } 

        public async Task<T> GetOrFetchObject<T>(string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null)
        {
            if (Cache.ContainsKey(key))
            {
                // Unlike GetObjectAsync, there is no catch here, so a stored value of another type
                // throws InvalidCastException.
                return (T)Cache[key];
            }

            T value = await fetchFunc();
            await InsertObjectAsync(key, value, absoluteExpiration);
            return value;
        } 

        public IObservable<T> GetAndFetchLatest<T>(string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null)
        {
            // FromAsync is cold: each subscription runs GetOrFetchObject once, emits that single
            // value and completes.
            return Observable.FromAsync(() => GetOrFetchObject(key, fetchFunc, absoluteExpiration));
        } 

        public async Task FlushAsync()
        {
        }

        public async Task InvalidateAll()
        {
            Cache.Clear();
        }
    }
}
