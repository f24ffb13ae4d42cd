/*
 * Holds a processed result: a status code, the resulting changes in Value, and untyped
 * content-type, declared-type and formatter details.
 */
namespace PribeVio.Ignite.Domain.Synchronization
{
    public class ChangesProcessingResultOutput
    {
        public object ContentTypes { get; set; }
        public object DeclaredType { get; set; }
        public object Formatters { get; set; }
        public string StatusCode { get; set; }
        public Change[] Value { get; set; }
    }
}
