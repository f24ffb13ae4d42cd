/*
 * Carries a full-text search request: entity type, keyword and paging values, serialized under
 * their plain property names.
 */
using PribeVio.Ignite.Messages;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.FullTextSearch
{
    public class FullTextSearchInputMessage : IInputMessage
    {
        public string EntityType { get; set; }
        public string Keyword { get; set; }
        public int PageNumber { get; set; }
        public int PageSize{ get; set; }
    }
}
