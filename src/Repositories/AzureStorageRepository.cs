/*
 * Lists, reads, uploads and deletes files in Azure Blob Storage, using one container per
 * StorageContainerType value. Each operation builds a fresh blob client from the connection string
 * in AppConfig and selects the container named by the lower-cased enum value. No client or
 * container reference is kept between calls.
 */
using System;
using Victoria.DelegateApp.Portable.Infrastructure;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Common;
using System.Net.Http;
using System.IO;
using System.Collections.Generic;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Prism.Navigation;
using System.Linq;
using ModernHttpClient;
using System.Threading.Tasks;
using IdentityModel.Client;

namespace Victoria.DelegateApp.Portable.Repositories
{
    public class AzureStorageRepository : IStorageRepository
    {
        private readonly IAppState _appState;
        private readonly ILogger _logger;
        private readonly ICacheManager _cacheManager;
        private readonly INavigationService _navigationService;

        public AzureStorageRepository(IAppState appState,
                                      ILogger logger,
                                      ICacheManager cacheManager,
                                      INavigationService navigationService)
        {
            _appState = appState;
            _logger = logger;
            _cacheManager = cacheManager;
            _navigationService = navigationService;
        }

        private CloudBlobContainer GetContainer(StorageContainerType containerType)
        {
            // The connection string is parsed on every call, so an invalid one throws from
            // whichever operation is running. The enum name is lower-cased because Azure container
            // names must be lower case.
            var client = CloudStorageAccount.Parse(AppConfig.StorageConnectionString).CreateCloudBlobClient();
            return client.GetContainerReference(containerType.ToString().ToLower());
        }

        private async Task<IList<string>> GetFilesListAsync(StorageContainerType containerType)
        {
            CloudBlobContainer container = GetContainer(containerType);

            var allBlobsList = new List<string>();
            BlobContinuationToken token = null;

            // Pages through the listing: each segment returns some names and a continuation token,
            // and the loop stops when the token is null, so containers larger than one segment are
            // still listed in full.
            do
            {
                var blobResult = await container.ListBlobsSegmentedAsync(token);
                if (blobResult.Results.Count() > 0)
                {
                    // Cast requires every listed item to be a CloudBlockBlob; any other item type
                    // in the segment throws InvalidCastException.
                    var blobNames = blobResult.Results.Cast<CloudBlockBlob>().Select(b => b.Name);
                    allBlobsList.AddRange(blobNames);
                }

                token = blobResult.ContinuationToken;
                
            } while (token != null);

            return allBlobsList;
        }

        /// <summary>
        /// Returns null, not an empty array, when the blob does not exist.
        /// </summary>
        public async Task<byte[]> GetFileAsync(StorageContainerType containerType,string name)
        {
            CloudBlobContainer c = GetContainer(containerType);
            var blob = c.GetBlobReference(name);
            if (await blob.ExistsAsync())
            {
                // Attributes are fetched first because the buffer is sized from Properties.Length,
                // which is populated by FetchAttributesAsync; a zero-byte blob gives an empty
                // array.
                await blob.FetchAttributesAsync();
                var blobBytes = new byte[blob.Properties.Length];
                await blob.DownloadToByteArrayAsync(blobBytes, 0);
                return blobBytes;
            }
            return null;
        }

        public async Task<string> UploadFileAsync(StorageContainerType containerType, string fileName, byte[] data)
        {
            var container = GetContainer(containerType);
            // Creates the container on first use. An existing blob with the same name is
            // overwritten, and the given fileName is returned unchanged.
            await container.CreateIfNotExistsAsync();
            var blob = container.GetBlockBlobReference(fileName);
            await blob.UploadFromStreamAsync(new MemoryStream(data));
            return fileName;
        }

        public async Task<bool> DeleteFileAsync(StorageContainerType containerType, string name)
        {
            var c = GetContainer(containerType);
            var blob = c.GetBlobReference(name);
            // True only when a blob was actually deleted; a missing blob gives false rather than
            // an error.
            return await blob.DeleteIfExistsAsync();
        }
    }
}
