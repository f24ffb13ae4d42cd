/*
 * Implements file operations by calling a remote file web API over HTTP. Every request is built
 * from a base URL chosen in the constructor and carries the current user's bearer token. Uploads
 * wrap content in FileInputMessage arrays, and reads fetch either raw bytes or deserialized File
 * objects. Byte-array publishing and syncing first pass the contents to an IFileDomainService
 * obtained from the domain service proxy, then post to the web API. Operations on new or deleted
 * files, moving files and stream publishing throw NotSupportedException.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Domain.Files;
using PribeVio.TESSALink.WebApi.Messages.Attachments;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using File = PribeVio.Ignite.Domain.Files.File;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class FileHttpDomainService : IFileDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IHttpRepository _httpRepository;
        /// <summary>
        /// Stays null when no configured entry matches, and interpolating null gives an empty
        /// string, so request URLs then start with the path alone.
        /// </summary>
        private readonly string baseUrl;

        public FileHttpDomainService(IOptions<ExternalServiceOptions> options, IHttpRepository httpRepository, IDomainServiceProxy domainServiceProxy, ICurrentUser currentUser)
        {
            // A null dependency raises TESSALinkException carrying the parameter's name.
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));

            // Takes the first entry in configuration order whose name is either the user-type name
            // ("gov" for government users, "*" otherwise) or "file". For example, a non-government
            // user with entries [file, *] gets the "file" entry, because it comes first.
            var serviceUri = options.Value.ServiceUris.FirstOrDefault(x =>
                x.ServiceName == (currentUser.IsGovUser ? "gov" : "*")
                || x.ServiceName == "file");

            if (serviceUri != null)
            {
                baseUrl = serviceUri.ServiceBaseUri;
            }
        }

        /// <summary>
        /// Recomputed on each use, so every request carries the token the current user holds at
        /// call time.
        /// </summary>
        private string AccessToken => "Bearer " + _currentUser.AccessToken;

        public async Task<string> CopyFile(string sourceTenantId, string targetTenantId, string documentId, string fileName)
        {
            // Posts with a null body and returns the server's string response.
            return await _httpRepository.Post<object, string>($"{baseUrl}/tenant/{sourceTenantId}/file/copyFile/targetTenantId/{documentId}/{fileName}", AccessToken, null);
        }

        public async Task<bool> Exists(string tenantId, string fileName)
        {
            return await _httpRepository.Get<bool>($"{baseUrl}/tenant/{tenantId}/file/exists/{fileName}", AccessToken);
        }

        /// <summary>
        /// This lookup, like the other members that throw, is not offered by this HTTP-backed
        /// service and fails for any input.
        /// </summary>
        public Task<File> GetDeletedFile(string tenantId, string entityId)
        {
            throw new NotSupportedException();
        }

        public Task<File[]> GetDeletedFiles(string tenantId)
        {
            throw new NotSupportedException();
        }

        public async Task<string> GetFileBase64(string tenantId, string fileName)
        {
            // The response bytes are decoded as UTF-8 text; a null response yields an empty string
            // rather than null.
            var fileBytes = await _httpRepository.Get($"{baseUrl}/tenant/{tenantId}/file/base64/{fileName}", AccessToken);
            if(fileBytes != null)
            {
                return Encoding.UTF8.GetString(fileBytes);
            }

            return string.Empty;
        }

        public async Task<File> GetFileByName(string tenantId, string fileName)
        {
            // A null or empty name returns null without sending any request.
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            var uri = string.Empty;
            // Without a tenant, the request goes to the tenant-less attachment route instead of
            // the tenant-scoped one.
            if (string.IsNullOrEmpty(tenantId))
            {
                uri = $"{baseUrl}/attachment/complete/{fileName}";
            }
            else
            {
                uri = $"{baseUrl}/tenant/{tenantId}/attachment/complete/{fileName}";
            }

            var file = await _httpRepository.Get<File>(uri, AccessToken);

            return file;
        }

        public async Task<byte[]> GetFileBytesByName(string tenantId, string fileName)
        {
            var uri = string.Empty;
            // Same tenant rule as GetFileByName, but the file route returns raw bytes rather than
            // a File object.
            if (string.IsNullOrEmpty(tenantId))
            {
                uri = $"{baseUrl}/file/{fileName}";
            }
            else
            {
                uri = $"{baseUrl}/tenant/{tenantId}/file/{fileName}";
            }

            return await _httpRepository.Get(uri, AccessToken);
        }

        public Task<File> GetNewFile(string tenantId, string entityId)
        {
            throw new NotSupportedException();
        }

        public Task<File[]> GetNewFiles(string tenantId)
        {
            throw new NotSupportedException();
        }

        public Task MoveFileToMainFolder(string tenantId, string entityId)
        {
            throw new NotSupportedException();
        }

        public async Task<string> PublishFile(string tenantId, string fileName, string fileBase64String)
        {
            // The server's reply is not read; the caller gets back the name it passed in.
            await _httpRepository.Post($"{baseUrl}/tenant/{tenantId}/file/uploadFiles", AccessToken,
              new[] { new FileInputMessage() { Base64Image = fileBase64String, InternalName = fileName } });

            return fileName;
        }

        public Task<string> PublishFile(string tenantId, string fileName, Stream fileStream)
        {
            throw new NotSupportedException();
        }

        public async Task<string> PublishFile(string tenantId, string fileName, byte[] fileContents)
        {
            // The proxied service receives the contents before the upload, so an exception there
            // stops the HTTP post from being sent.
            await _domainServiceProxy.GetServiceProxy<IFileDomainService>().SyncFile(tenantId, fileName, fileContents);

            await _httpRepository.Post($"{baseUrl}/tenant/{tenantId}/file/uploadFiles", AccessToken,
              new[] { new FileInputMessage() { Base64Image = Convert.ToBase64String(fileContents), InternalName = fileName } });

            return fileName;
        }

        public async Task Remove(string tenantId, string filename)
        {
            // The file name travels as a query parameter rather than as a path segment.
            await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/attachment?filename={filename}", AccessToken);
        }

        public async Task<bool> SyncFile(string tenantId, string entityId, byte[] fileContents)
        {
            await _domainServiceProxy.GetServiceProxy<IFileDomainService>().SyncFile(tenantId, entityId, fileContents);

            // Unlike the uploads, the raw bytes go in Contents with no Base64 conversion. True is
            // returned whenever both awaited calls finish without throwing.
            await _httpRepository.Post($"{baseUrl}/tenant/{tenantId}/file/syncFiles", AccessToken,
              new[] {
                new FileInputMessage()
                {
                    Contents = fileContents, InternalName = entityId
                } 
              });

            return true;
        }
    }
}
