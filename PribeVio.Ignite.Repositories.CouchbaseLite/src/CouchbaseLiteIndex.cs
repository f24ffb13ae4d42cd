/*
 * Keeps a process-wide, static collection of named value indexes that callers register and read
 * back. A CouchbaseLiteIndex can only be built through CreateNew, which throws IgniteException for
 * a null or empty name or a null index definition. The manager's string overload goes through
 * CreateNew too. Entries live in a ConcurrentBag, so concurrent adds are allowed, duplicate names
 * are kept and order is not guaranteed.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Couchbase.Lite.Query;

namespace PribeVio.Ignite.Repositories.CouchbaseLite
{
    public static class CouchbaseLiteIndexManager
    {
        /// <summary>
        /// Each read copies the bag into a new list, so a list already returned does not show
        /// indexes added later.
        /// </summary>
        public static IReadOnlyList<CouchbaseLiteIndex> Indexes => _indexes.ToList().AsReadOnly();

        private static ConcurrentBag<CouchbaseLiteIndex> _indexes = new ConcurrentBag<CouchbaseLiteIndex>();

        public static void AddIndex(CouchbaseLiteIndex couchbaseLiteIndex)
        {
            _indexes.Add(couchbaseLiteIndex);
        }

        public static void AddIndex(string name, IValueIndex valueIndex) => AddIndex(CouchbaseLiteIndex.CreateNew(name, valueIndex));
    }

    public class CouchbaseLiteIndex
    {
        private CouchbaseLiteIndex()
        {
        }

        public static CouchbaseLiteIndex CreateNew(string name, IValueIndex indexMetadata)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new IgniteException("name cannot be null nor empty.");
            }

            if (indexMetadata == null)
            {
                throw new IgniteException("indexMetadata cannot be null.");
            }

            return new CouchbaseLiteIndex()
            {
                Name = name,
                IndexMetadata = indexMetadata
            };
        }

        public IValueIndex IndexMetadata { get; set; } = default!;

        public string Name { get; set; } = null!;
    }
}
