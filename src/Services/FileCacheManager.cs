using System;
using System.IO;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Victoria.DelegateApp.Portable.Interfaces;

namespace Victoria.DelegateApp.Portable.Services
{
    /// <summary>
    /// Cache kept on the device's storage: one JSON file per key under the folder given to the
    /// constructor, holding the value (with its type names, so that interfaces such as IUserInfo
    /// read back) and its expiry. An expired entry reads as missing and is deleted.
    /// </summary>
    public class FileCacheManager : ICacheManager
    {
        private const string FileExtension = ".cache.json";

        private static readonly JsonSerializerSettings ValueSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        private readonly object _lock = new object();
        private readonly string _folder;

        public FileCacheManager(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(_folder);
        }

        public Task<T> GetObjectAsync<T>(string key)
        {
            // Read off the main thread, as the device's storage is.
            return Task.Run(() => Read<T>(key, out _));
        }

        public Task InsertObjectAsync<T>(string key, T obj, DateTimeOffset? absoluteExpiration = null)
        {
            var entry = new CacheEntry
            {
                Key = key,
                Expiration = absoluteExpiration,
                Value = JsonConvert.SerializeObject(obj, typeof(T), ValueSettings)
            };
            var json = JsonConvert.SerializeObject(entry);

            lock (_lock)
            {
                var path = GetPath(key);
                var tempPath = path + ".tmp";
                File.WriteAllText(tempPath, json, Encoding.UTF8);
                File.Move(tempPath, path, true);
            }

            return Task.CompletedTask;
        }

        public Task RemoveObjectAsync(string key)
        {
            lock (_lock)
            {
                File.Delete(GetPath(key));
            }

            return Task.CompletedTask;
        }

        public async Task<T> GetOrFetchObject<T>(string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null)
        {
            var cached = Read<T>(key, out bool found);
            if (found)
            {
                return cached;
            }

            T value = await fetchFunc();
            await InsertObjectAsync(key, value, absoluteExpiration);
            return value;
        }

        /// <summary>
        /// The cached value first when there is one, then the fetched value, which also replaces
        /// the cached one.
        /// </summary>
        public IObservable<T> GetAndFetchLatest<T>(string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null)
        {
            return Observable.Create<T>(async observer =>
            {
                var cached = Read<T>(key, out bool found);
                if (found)
                {
                    observer.OnNext(cached);
                }

                T value;
                try
                {
                    value = await fetchFunc();
                    await InsertObjectAsync(key, value, absoluteExpiration);
                }
                catch (Exception e)
                {
                    observer.OnError(e);
                    return;
                }

                observer.OnNext(value);
                observer.OnCompleted();
            });
        }

        public Task FlushAsync()
        {
            // Every write goes to its file at once.
            return Task.CompletedTask;
        }

        public Task InvalidateAll()
        {
            lock (_lock)
            {
                foreach (var file in Directory.GetFiles(_folder, "*" + FileExtension))
                {
                    File.Delete(file);
                }
            }

            return Task.CompletedTask;
        }

        private T Read<T>(string key, out bool found)
        {
            found = false;
            CacheEntry entry;

            lock (_lock)
            {
                var path = GetPath(key);
                if (!File.Exists(path))
                {
                    return default(T);
                }

                try
                {
                    entry = JsonConvert.DeserializeObject<CacheEntry>(File.ReadAllText(path, Encoding.UTF8));
                }
                catch (JsonException)
                {
                    // An unreadable file counts as missing.
                    File.Delete(path);
                    return default(T);
                }

                if (entry == null || entry.Key != key)
                {
                    return default(T);
                }

                if (entry.Expiration.HasValue && entry.Expiration.Value <= DateTimeOffset.Now)
                {
                    File.Delete(path);
                    return default(T);
                }
            }

            try
            {
                var value = JsonConvert.DeserializeObject<T>(entry.Value, ValueSettings);
                found = true;
                return value;
            }
            catch (JsonException)
            {
                // Stored as another type than the one asked for.
                return default(T);
            }
        }

        /// <summary>
        /// Letters, digits, '-' and '_' are kept; any other character becomes '.' and its hex
        /// code, so different keys never share a file.
        /// </summary>
        private string GetPath(string key)
        {
            var name = new StringBuilder();
            foreach (var c in key ?? string.Empty)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_')
                {
                    name.Append(c);
                }
                else
                {
                    name.Append('.').Append(((int)c).ToString("x4"));
                }
            }

            return Path.Combine(_folder, name + FileExtension);
        }

        private class CacheEntry
        {
            public string Key { get; set; }
            public DateTimeOffset? Expiration { get; set; }
            public string Value { get; set; }
        }
    }
}
