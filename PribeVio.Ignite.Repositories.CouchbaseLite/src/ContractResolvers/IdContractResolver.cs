using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace PribeVio.Ignite.Repositories.CouchbaseLite.ContractResolvers
{
    /// <summary>
    /// Maps the document id column of a query row ("id", the name Couchbase Lite gives Meta.ID)
    /// onto the key property of a domain entity, whatever its own JSON name, and lets it be set
    /// even when its setter is not public.
    /// </summary>
    public class IdContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // Only the key of an entity is mapped; nested value objects keep their own "id".
            if (typeof(DomainEntity).IsAssignableFrom(member.DeclaringType) &&
                (member.Name == nameof(DomainEntity.Id) || member.GetCustomAttribute<KeyAttribute>() != null))
            {
                property.PropertyName = "id";
                property.Writable = true;
            }

            return property;
        }
    }
}
