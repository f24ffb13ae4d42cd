/*
 * Gives Json.NET a byte[] contract that carries the empty-array converter, so any serializer using
 * this resolver writes empty byte arrays as null. All other types keep the default contract.
 */
using PribeVio.Ignite.Repositories.CouchbaseLite.Converters;
using Newtonsoft.Json.Serialization;

namespace PribeVio.Ignite.Repositories.CouchbaseLite.ContractResolvers
{
    public class EmptyByteArrayToNullContractResolver : DefaultContractResolver
    {
        protected override JsonContract CreateContract(System.Type objectType)
        {
            var jsonContract = base.CreateContract(objectType);

            if (objectType == typeof(byte[]))
            {
                jsonContract.Converter = new EmptyByteArrayToNullConverter();
            }

            return jsonContract;
        }
    }
}
