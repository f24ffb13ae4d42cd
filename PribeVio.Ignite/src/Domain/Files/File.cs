/*
 * Builds tenant-scoped file entities from base64 text, a byte array or a stream. Before the name
 * is stored, every character that Path.GetInvalidFileNameChars reports is replaced with an
 * underscore. The base64 overload decodes its text and hands the bytes to the byte-array overload.
 * The stream overload sanitises the name the same way but stores the stream in ContentStream
 * instead of Contents.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace PribeVio.Ignite.Domain.Files
{
    public class File : DomainEntityFile, IFile, IAggregateRoot
    {
        [JsonProperty("name")]
        public string Name { get; internal set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; internal set; }

        public static File CreateNew(string tenantId, string fileName, string fileBase64String)
        {
            // Convert.FromBase64String throws FormatException on malformed text, so in that case
            // no entity is built.
            return CreateNew(tenantId, fileName, Convert.FromBase64String(fileBase64String));
        }

        public static File CreateNew(string tenantId, string fileName, byte[] fileContents)
        {
            // The invalid set depends on the platform, but '/' is in it everywhere, so "a/b.txt"
            // always becomes "a_b.txt".
            var invalidChars = Path.GetInvalidFileNameChars().ToList(); ;
            invalidChars.ForEach(x =>
            {
                fileName = fileName.Replace(x, '_');
            });

            var file = new File()
            {
                Contents = fileContents,
                Name = fileName,
                TenantId = tenantId
            };

            return file;
        }

        public static File CreateNew(string tenantId, string fileName, Stream fileContents)
        {
            var invalidChars = Path.GetInvalidFileNameChars().ToList(); ;
            invalidChars.ForEach(x =>
            {
                fileName = fileName.Replace(x, '_');
            });

            var file = new File()
            {
                ContentStream = fileContents,
                Name = fileName,
                TenantId = tenantId
            };

            return file;
        }
    }
}
