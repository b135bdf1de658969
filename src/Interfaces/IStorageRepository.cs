/*
 * Blob storage by container: read a file's bytes, upload bytes and receive a string, or delete
 * with a bool result.
 */
using System.Threading.Tasks;

using Victoria.DelegateApp.Portable.Infrastructure.Enums;

namespace Victoria.DelegateApp.Portable.Interfaces
{
    public interface IStorageRepository
    {
        Task<byte[]> GetFileAsync(StorageContainerType containerType, string name);

        Task<string> UploadFileAsync(StorageContainerType containerType, string fileName, byte[] data);

        Task<bool> DeleteFileAsync(StorageContainerType containerType, string name);
    }
}
