/*
 * Carries the outcome of an import: entities added, entities excluded, error messages and a result
 * type. Both counts read zero when their arrays are null.
 */
namespace PribeVio.TESSALink.Domain.Import
{
    public class ImportResult<T> : IImportResult
    {
        public T[] Added { get; set; }
        public int AddedCount
        {
            get
            {
                return Added?.Length ?? 0;
            }
        }
        public string[] ErrorMessages { get; set; }
        public T[] Excluded { get; set; }
        public int ExcludedCount
        {
            get
            {
                return Excluded?.Length ?? 0;
            }
        }
        public ImportResultType ImportResultType { get; set; }
    }
}
