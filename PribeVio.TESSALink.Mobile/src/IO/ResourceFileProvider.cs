/*
 * File provider over embedded resources: each subpath is passed unchanged to ResourceFileInfo as a
 * resource name, directory listings are always empty, and watching never signals.
 */
using Microsoft.Extensions.FileProviders;
using PribeVio.Ignite.Mobile.FileProviders;
using PribeVio.Ignite.Mobile.Primitives;

namespace PribeVio.TESSALink.Mobile.IO
{
    public class ResourceFileProvider : IFileProvider
    {
        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            return new ResourceDirectoryContents();
        }

        /// <summary>
        /// Virtual so that subclasses can map subpaths to resource names differently.
        /// </summary>
        public virtual IFileInfo GetFileInfo(string subpath)
        {
            return new ResourceFileInfo(subpath);
        }

        public Microsoft.Extensions.Primitives.IChangeToken Watch(string filter)
        {
            return new ResourceChangeToken();
        }
    }
}
