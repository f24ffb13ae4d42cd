/*
 * Supplies file info for resource files by wrapping each requested name in an
 * AndroidResourceFileInfo.
 */
using PribeVio.TESSALink.Mobile.IO;

namespace PribeVio.TESSALink.Mobile.Droid.IO
{
    internal class AndroidResourceFileProvider : ResourceFileProvider
    {
        public override Microsoft.Extensions.FileProviders.IFileInfo GetFileInfo(string fileName)
        {
            return new AndroidResourceFileInfo(fileName);
        }
    }
}
