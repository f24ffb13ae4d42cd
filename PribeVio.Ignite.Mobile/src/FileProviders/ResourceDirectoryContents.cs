/*
 * Describes a directory with no contents: both enumerators yield nothing, and Exists is never
 * assigned, so it stays false.
 */
using Microsoft.Extensions.FileProviders;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.Ignite.Mobile.FileProviders
{
    public class ResourceDirectoryContents : IDirectoryContents
    {
        public bool Exists { get; }

        public IEnumerator<IFileInfo> GetEnumerator()
        {
            return Enumerable.Empty<IFileInfo>().GetEnumerator();
        }

        /// <summary>
        /// Delegates to the generic enumerator, so both ways of enumerating the listing stay empty.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
