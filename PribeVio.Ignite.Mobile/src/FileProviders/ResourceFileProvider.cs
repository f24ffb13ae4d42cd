using PribeVio.Ignite.Mobile.Primitives;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using System.Reflection;

namespace PribeVio.Ignite.Mobile.FileProviders
{
    //Ref: https://github.com/dotnet/aspnetcore/blob/master/src/Razor/Microsoft.AspNetCore.Razor/test/testassets/EmbedderLayoutRazorProject/EmbeddedResourceFileProvider.cs
    /// <summary>
    /// An <see cref="IFileProvider"/> wrapping an embedded resource.
    /// </summary>
    /// <remarks>
    /// This is intentionally simple to support our unit tests and should match what we want from 'standard' resource support. 
    /// It does *not* support wildcard patterns.
    /// 
    /// It won't report any file watch events, and the assemblies returned are immutable.
    /// </remarks>
    public class ResourceFileProvider : IFileProvider
    {
        private readonly Assembly _assembly;

        public ResourceFileProvider(Assembly assembly)
        {
            // A null assembly fails here at construction rather than on the first file lookup.
            _assembly = assembly ?? throw new IgniteException("Assembly cannot bel set to null.");
        }
        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            // Directory listing does not depend on the subpath; every call returns a new
            // ResourceDirectoryContents.
            return new ResourceDirectoryContents();
        }

        public virtual IFileInfo GetFileInfo(string subpath)
        {
            // No existence check is made here; callers must test Exists on the returned info
            // before reading it.
            return new ResourceFileInfo(subpath, _assembly);
        }

        public IChangeToken Watch(string filter)
        {
            // Embedded resources cannot change at run time, so the token never fires and any
            // filter gets the same inert token.
            return new ResourceChangeToken();
        }
    }
}
