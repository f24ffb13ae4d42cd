/*
 * Declares one asynchronous operation that copies a local file at a given path into a given block
 * blob.
 */
using Microsoft.Azure.Storage.Blob;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Repositories.AzureBlobStorage
{
    public interface IAzureBlobStorageDataMovementService
    {
        Task UploadBlobFromFileSystem(CloudBlockBlob cloudBlockBlob, string filePath);
    }
}
