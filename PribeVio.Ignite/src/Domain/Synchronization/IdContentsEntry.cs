using System.Dynamic;

namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// An entry in the synchronization data containing a document id
    /// </summary>
    public class IdContentsEntry
    {
        public IdContentsEntry()
        {
        }

        /// <summary>
        /// Contents is kept as the same object, not copied.
        /// </summary>
        public IdContentsEntry(string id, ExpandoObject contents)
        {
            this.Id = id;
            this.Contents = contents;
        }

        public ExpandoObject Contents { get; set; }
        public string Id { get; set; }
    }
}
