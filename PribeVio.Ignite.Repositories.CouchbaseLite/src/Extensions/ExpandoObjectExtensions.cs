/*
 * Turns an ExpandoObject into a plain string-keyed map for Couchbase Lite by walking its members
 * rather than reflecting on attributes. ToCouchbaseLiteDictionary starts the walk and keeps every
 * key, id included. CreateEntityDictionary recurses into nested dictionaries, lists and expando
 * objects, and hands value objects to DomainEntityExtensions.CreateEntityDictionary so they are
 * written by their JSON properties. Dates, enums and other values follow the same rules as in
 * DomainEntityExtensions.
 */
using Couchbase.Lite;
using PribeVio.Ignite;
using PribeVio.Ignite.Extensions;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace PribeVio.Ignite.Repositories.CouchbaseLite.Extensions
{
    public static class ExpandoObjectExtensions
    {
        public static IDictionary<string, object> ToCouchbaseLiteDictionary(this ExpandoObject expandoObject)
        {
            return CreateEntityDictionary(expandoObject);
        }

        /// <summary>
        /// The parameter is dynamic so that both expando objects and the string-keyed dictionaries
        /// built below can be enumerated as key/value pairs.
        /// </summary>
        private static IDictionary<string, object> CreateEntityDictionary(dynamic value)
        {
            // A value object is not a map: it is written by its JSON properties, as in an entity.
            if (value is ValueObject)
            {
                // The cast to object binds this call at compile time to the internal method
                // instead of resolving it dynamically.
                return DomainEntityExtensions.CreateEntityDictionary((object)value);
            }

            Dictionary<string, object> dictionary = new Dictionary<string, object>();

            foreach (KeyValuePair<string, dynamic> property in value)
            {
                var key = property.Key;

                // A null member keeps its key with a null value; it is handled first because a
                // null value has no type to read.
                if (property.Value == null)
                {
                    dictionary.Add(key, null);
                    continue;
                }

                // The type comes from the runtime value, since expando members carry no declared
                // type.
                System.Type propertyType = property.Value.GetType();
                var nullType = System.Nullable.GetUnderlyingType(propertyType);
                var isNullableType = nullType != null;
                var propertyValue = property.Value;

                if (isNullableType)
                {
                    propertyType = nullType;
                }

                // Any generic Dictionary value is converted entry by entry through this same method.
                if (propertyType.IsGenericType && (propertyType.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
                {
                    // Keys are turned into text, so a Dictionary<int, string> entry with key 5 is
                    // stored under "5"; values are then converted by the recursive call.
                    var entries = new Dictionary<string, object>();
                    foreach (System.Collections.DictionaryEntry entry in (System.Collections.IDictionary)propertyValue)
                    {
                        entries.Add(entry.Key.ToString(), entry.Value);
                    }
                    dictionary.Add(key, CreateEntityDictionary(entries));
                }
                else if (propertyType.IsArray || (propertyType.IsGenericType && (propertyType.GetGenericTypeDefinition() == typeof(List<>))))
                {
                    // Lists and arrays become a Couchbase array in order, with each element
                    // converted by its runtime type.
                    MutableArrayObject list = new MutableArrayObject();

                    foreach (dynamic item in (System.Collections.IList)propertyValue)
                    {
                        var itemType = item.GetType();

                        // Value objects and expandos in a list become nested dictionaries by
                        // recursion; dates become UTC text and other elements go in as they are.
                        if (itemType.IsSubclassOf(typeof(ValueObject)) || itemType == typeof(ExpandoObject))
                        {
                            MutableDictionaryObject newItem = new MutableDictionaryObject(CreateEntityDictionary(item));
                            list.AddDictionary(newItem);
                        }
                        else
                        {
                            if (item is System.DateTime)
                            {
                                list.AddString(item.ToUniversalTime().ToString("s") + "Z");
                            }
                            else
                            {
                                list.AddValue(item);
                            }
                        }
                    }

                    dictionary.Add(key, list);
                }
                else if (propertyType.IsSubclassOf(typeof(ValueObject)) || propertyType == typeof(ExpandoObject))
                {
                    // A nested value object is passed on to the entity converter by the check at
                    // the top of the recursive call, while an expando is walked member by member.
                    dictionary.Add(key, CreateEntityDictionary(propertyValue));
                }
                else if (propertyType.IsEnum)
                {
                    // As in the entity converter, an EnumMember value wins over the member name,
                    // and a value that matches no field is stored as its ToString text.
                    var item = propertyType.GetFields().Where(x => x.Name == propertyValue.ToString()).Select(x => x.GetCustomAttribute<EnumMemberAttribute>()).FirstOrDefault();

                    if (item != null)
                    {
                        dictionary.Add(key, item.Value);
                    }
                    else
                    {
                        dictionary.Add(key, propertyValue.ToString());
                    }
                }
                else
                {
                    // Dates keep whole seconds and gain a Z after conversion to UTC; strings,
                    // numbers and other values are stored unchanged.
                    if (propertyValue is System.DateTime)
                    {
                        propertyValue = ((System.DateTime)propertyValue).ToUniversalTime().ToString("s") + "Z";
                    }
                    dictionary.Add(key, propertyValue);
                }
            }

            return dictionary;
        }
    }
}
