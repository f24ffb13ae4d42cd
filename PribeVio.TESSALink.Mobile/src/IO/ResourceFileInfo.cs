/*
 * File info over a resource embedded in this assembly: PhysicalPath is the manifest resource name
 * used to open the stream, and Name is its last path segment.
 */
using Microsoft.Extensions.FileProviders;

using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PribeVio.TESSALink.Mobile.IO
{
    public class ResourceFileInfo : IFileInfo
    {
        public bool Exists
        {
            get
            {
                return typeof(ResourceFileInfo).GetTypeInfo().Assembly.GetManifestResourceNames()
                    .Contains(Name);
            }
        }

        public bool IsDirectory => false;

        /// <summary>
        /// Returns the current time on each read rather than a stored timestamp.
        /// </summary>
        public DateTimeOffset LastModified => DateTimeOffset.Now;

        public long Length
        {
            get
            {
                // Opens a new resource stream on every read just to get its size.
                return CreateReadStream().Length;
            }
        }

        public string Name { get; }

        public string PhysicalPath { get; }

        public Stream CreateReadStream()
        {
           return typeof(ResourceFileInfo).GetTypeInfo().Assembly
                .GetManifestResourceStream(PhysicalPath);
        }

        public ResourceFileInfo(string path)
        {
            PhysicalPath = path;
            // For example, "Templates/a.html" gives Name "a.html".
            Name = Path.GetFileName(path);
        }
    }
}
