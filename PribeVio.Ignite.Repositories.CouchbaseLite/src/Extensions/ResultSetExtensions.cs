/*
 * Turns a Couchbase Lite query result set into an array of T by round-tripping it through JSON
 * with two different resolvers.
 */
using System.Linq;
using Couchbase.Lite.Query;
using PribeVio.Ignite.Repositories.CouchbaseLite.ContractResolvers;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Repositories.CouchbaseLite.Extensions
{
    public static class ResultSetExtensions
    {
        public static T[] ToDomainEntity<T>(this IResultSet resultSet)
        {
            var jsonSerializerSettings = new JsonSerializerSettings{ContractResolver = new EmptyByteArrayToNullContractResolver()};
            var idJsonSerializerSettings = new JsonSerializerSettings{ContractResolver = new IdContractResolver()};

            // The serialize pass writes empty byte arrays as null. The deserialize pass then reads
            // that JSON back into T[] under the IdContractResolver settings.
            var jsonArray = JsonConvert.SerializeObject(resultSet, jsonSerializerSettings);
            var jsonObjects = JsonConvert.DeserializeObject<T[]>(jsonArray, idJsonSerializerSettings);
            return jsonObjects.AsEnumerable().ToArray();
        }
    }
}
