/*
 * Turns a domain entity into a plain string-keyed map that Couchbase Lite can store, by reflecting
 * over the properties marked with Newtonsoft's JsonProperty attribute. ToCouchbaseLiteDictionary
 * is the public entry point and drops the id key at the top level only. CreateEntityDictionary
 * then walks each marked property and picks a conversion by its type. Lists, arrays, nested value
 * objects, entities and expando objects are handled by recursive calls, so nested maps keep any id
 * key. Dates are written as UTC text, enums as their EnumMember value or name, and most other
 * values go in unchanged.
 */
using Couchbase.Lite;
using PribeVio.Ignite;
using PribeVio.Ignite.Extensions;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace PribeVio.Ignite.Repositories.CouchbaseLite.Extensions
{
    public static class DomainEntityExtensions
    {
        public static IDictionary<string, object> ToCouchbaseLiteDictionary(this DomainEntity domainEntity)
        {
            return CreateEntityDictionary(domainEntity, true);
        }

        /// <summary>
        /// The value must not be null, since its type is read by reflection; removeIdProperty
        /// defaults to false, so every recursive call keeps the id.
        /// </summary>
        internal static IDictionary<string, object> CreateEntityDictionary(object value, bool removeIdProperty = false)
        {
            // An ExpandoObject is copied member for member into a new dictionary, with none of the
            // date, enum or list conversions below.
            if (value is ExpandoObject expando)
            {
                return new Dictionary<string, object>(expando);
            }

            Dictionary<string, object> dictionary = new Dictionary<string, object>();

            // Properties without a JsonProperty attribute are skipped; the key is the attribute's
            // PropertyName, or the CLR property name when none is set.
            foreach (var property in value.GetType().GetProperties().Where(x => x.GetCustomAttribute<Newtonsoft.Json.JsonPropertyAttribute>() != null))
            {
                var key = property.GetCustomAttribute<Newtonsoft.Json.JsonPropertyAttribute>().PropertyName ?? property.Name;

                // The match ignores case, so Id, ID and id are all dropped when removeIdProperty
                // is set.
                if (removeIdProperty && key.ToLower() == "id")
                {
                    continue;
                }

                System.Type propertyType = property.PropertyType;
                // For a Nullable<T> property the branches below test T, so an int? holding 3 is
                // stored as 3 and a nullable enum reaches the enum branch.
                var nullType = System.Nullable.GetUnderlyingType(propertyType);
                var isNullableType = nullType != null;
                var propertyValue = property.GetValue(value);

                if (isNullableType)
                {
                    propertyType = nullType;
                }

                // A null value still adds the key with null, so the stored map lists every marked
                // property.
                if (propertyValue == null)
                {
                    dictionary.Add(key, propertyValue);
                }
                else if (propertyType.IsArray || (propertyType.IsGenericType && (propertyType.GetGenericTypeDefinition() == typeof(List<>))))
                {
                    // Arrays and List<T> become a Couchbase array in element order; each element's
                    // runtime type picks its conversion, not the declared element type.
                    MutableArrayObject list = new MutableArrayObject();

                    foreach (dynamic item in (System.Collections.IList)propertyValue)
                    {
                        // A null element (a UT reading not taken) keeps its place in the array.
                        if (item == null)
                        {
                            list.AddValue(null);
                            continue;
                        }

                        var itemType = item.GetType();

                        // Value objects and expandos inside a list are converted recursively and
                        // added as nested dictionaries.
                        if (itemType.IsSubclassOf(typeof(ValueObject)) || itemType == typeof(ExpandoObject))
                        {
                            MutableDictionaryObject newItem = new MutableDictionaryObject(CreateEntityDictionary(item));
                            list.AddDictionary(newItem);
                        }
                        else
                        {
                            if (item is DateTime)
                            {
                                // The sortable format keeps whole seconds only and the appended Z
                                // marks UTC, which is why the time is shifted to UTC before
                                // formatting.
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
                else if ((propertyType != null && propertyValue.GetType().IsSubclassOf(typeof(DomainEntity)) || propertyType.IsSubclassOf(typeof(ValueObject))) || propertyType == typeof(ExpandoObject))
                {
                    dictionary.Add(key, CreateEntityDictionary(propertyValue));
                }
                else if (propertyType.IsEnum)
                {
                    // The enum value's name is matched against the enum's fields to read its
                    // EnumMember attribute: a member Active marked with Value active is stored as
                    // active, and without the attribute as Active. A combined flags value such as
                    // "A, B" matches no field and so is stored as that text.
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
                else if (propertyType == typeof(Dictionary<string, object>))
                {
                    // Only an exact Dictionary<string, object> lands here; its DateTime entries
                    // are formatted as in lists, and other entry values are copied without further
                    // conversion.
                    MutableDictionaryObject obj = new MutableDictionaryObject();

                    foreach (var item in (Dictionary<string, object>)propertyValue)
                    {
                        var itemValue = item.Value;

                        if (itemValue is DateTime dateTime)
                        {
                            obj.SetString(item.Key, dateTime.ToUniversalTime().ToString("s") + "Z");
                        }
                        else
                        {
                            obj.SetValue(item.Key, item.Value);
                        }
                    }

                    dictionary.Add(key, obj);
                }
                else if (propertyType == typeof(object) && TypeExtension.IsAnonymousType(propertyValue.GetType()))
                {
                    // An anonymous object is stored under its public property names, with its
                    // values copied as they are.
                    var properties = propertyValue.GetType().GetProperties();
                    var proprtiesDictionary = properties.ToDictionary(x => x.Name, x => x.GetValue(propertyValue, null));
                    MutableDictionaryObject anonymousObjectDictionary = new MutableDictionaryObject(proprtiesDictionary);
                    dictionary.Add(key, anonymousObjectDictionary);
                }
                else
                {
                    // Any other DateTime is written as UTC text like list elements; remaining
                    // values such as strings, numbers and booleans go in unchanged.
                    if (propertyValue is DateTime)
                    {
                        propertyValue = ((DateTime)propertyValue).ToUniversalTime().ToString("s") + "Z";
                    }
                    dictionary.Add(key, propertyValue);
                }
            }

            return dictionary;
        }
    }
}
