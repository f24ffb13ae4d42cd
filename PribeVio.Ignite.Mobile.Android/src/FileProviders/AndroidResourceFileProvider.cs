/*
 * Hands out asset-backed file info for any requested name, while the base provider keeps its
 * assembly-based setup.
 */
using System.Reflection;
using Microsoft.Extensions.FileProviders;

using PribeVio.Ignite.Mobile.FileProviders;

namespace PribeVio.Ignite.Mobile.Android.FileProviders
{
    public class AndroidResourceFileProvider : ResourceFileProvider
    {
        #region - Constructors -

        public AndroidResourceFileProvider(Assembly assembly)
            : base(assembly)
        {

        }

        #endregion

        /// <summary>
        /// Nothing is looked up here: whether the file exists is checked later through Exists.
        /// </summary>
        public override IFileInfo GetFileInfo(string fileName)
        {
            return new AndroidResourceFileInfo(fileName);
        }
    }
}
