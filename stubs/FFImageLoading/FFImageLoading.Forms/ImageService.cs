// Stand-in for FFImageLoading's image service and its cache (FFImageLoading, FFImageLoading.Cache, FFImageLoading.Work), written from the app's calls.
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using Xamarin.Forms;

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory, Disk, All }
}

namespace FFImageLoading.Work
{
    /// <summary>A change applied to an image before it is shown; Key names it in the cache.</summary>
    public interface ITransformation
    {
        string Key { get; }
    }
}

namespace FFImageLoading
{
    /// <summary>Keeps the keys of the images shown (file names and addresses); InvalidateCacheAsync forgets them.</summary>
    public class ImageService
    {
        readonly HashSet<string> memoryCache = new HashSet<string>();

        public static ImageService Instance { get; } = new ImageService();

        /// <summary>The keys of the images cached now.</summary>
        public IReadOnlyCollection<string> CachedKeys
        {
            get
            {
                lock (memoryCache)
                {
                    return new List<string>(memoryCache);
                }
            }
        }

        public Task InvalidateCacheAsync(CacheType cacheType)
        {
            // No image is ever written to disk here, so Disk has nothing to forget.
            if (cacheType == CacheType.Memory || cacheType == CacheType.All)
            {
                lock (memoryCache)
                {
                    memoryCache.Clear();
                }
            }
            return Task.CompletedTask;
        }

        internal void Remember(ImageSource source)
        {
            string key = null;
            if (source is FileImageSource file)
            {
                key = file.File;
            }
            else if (source is UriImageSource uri)
            {
                key = uri.Uri?.ToString();
            }
            if (!string.IsNullOrEmpty(key))
            {
                lock (memoryCache)
                {
                    memoryCache.Add(key);
                }
            }
        }
    }
}
