/*
 * Presents one embedded manifest resource of an assembly as an IFileInfo, so file-provider
 * consumers can read it like a file. The constructor stores the full path, which is used to open
 * the stream, and the file-name part of that path, which is used for the existence check.
 */
using Microsoft.Extensions.FileProviders;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PribeVio.Ignite.Mobile.FileProviders
{
    //Ref: https://github.com/dotnet/aspnetcore/blob/master/src/Razor/Microsoft.AspNetCore.Razor/test/testassets/EmbedderLayoutRazorProject/EmbeddedResourceProjectItem.cs
    public class ResourceFileInfo : IFileInfo
    {
        private readonly Assembly _assembly;

        public ResourceFileInfo(string path, Assembly assembly)
        {
            _assembly = assembly ?? throw new IgniteException("Assembly cannot bel set to null.");
            PhysicalPath = path;
            Name = Path.GetFileName(path);
        }

        public bool Exists
        {
            get
            {
                // Only the file-name part is matched, so the path "Views/Home.cshtml" counts as
                // existing only if a resource is named exactly "Home.cshtml".
                return _assembly.GetManifestResourceNames().Contains(Name);
            }
        }

        public bool IsDirectory
        {
            get
            {
                return false;
            }
        }

        public DateTimeOffset LastModified
        {
            get
            {
                // There is no stored timestamp, so each read returns the current clock time.
                return DateTimeOffset.Now;
            }
        }

        public long Length
        {
            get
            {
                var stream = CreateReadStream();
                return stream.Length;
            }
        }

        public string Name { get; }

        public string PhysicalPath { get; }

        public Stream CreateReadStream()
        {
            return _assembly.GetManifestResourceStream(PhysicalPath);
        }
    }
}
