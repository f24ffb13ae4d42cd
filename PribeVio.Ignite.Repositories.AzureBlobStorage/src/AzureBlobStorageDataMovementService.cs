/*
 * Uploads a local file into an Azure block blob by awaiting the storage client's asynchronous file
 * upload, so callers can await completion.
 */
using Microsoft.Azure.Storage.Blob;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Repositories.AzureBlobStorage
{
    public class AzureBlobStorageDataMovementService : IAzureBlobStorageDataMovementService
    {
        public async Task UploadBlobFromFileSystem(CloudBlockBlob cloudBlockBlob, string filePath)
        {
            await cloudBlockBlob.UploadFromFileAsync(filePath);
        }
    }
}
