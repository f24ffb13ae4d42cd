/*
 * Converts a string-keyed dictionary into an ExpandoObject. It recurses so that nested
 * dictionaries become ExpandoObjects too, including dictionaries that sit directly inside a
 * collection value. All other values are carried over under the same keys.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;

namespace PribeVio.Ignite.Extensions
{
    public static class DictionaryExtensions
    {
        public static ExpandoObject ToExpandoObject(this IDictionary<string, object> dictionary)
        {
            var expando = new ExpandoObject();
            var expandoDictionary = (IDictionary<string, object>)expando;

            foreach (var item in dictionary)
            {
                if (item.Value == null)
                {
                    expandoDictionary.Add(item.Key, null);
                }
                else if (item.Value is IDictionary<string, object> value)
                {
                    var nested = value.ToExpandoObject();
                    expandoDictionary.Add(item.Key, nested);
                }
                else if (item.Value is ICollection)
                {
                    // Any ICollection becomes a List<object>. Only one level of the collection is
                    // converted, so a dictionary inside a collection nested within it stays a
                    // plain dictionary.
                    var itemList = new List<object>();
                    foreach (var collectionItem in (ICollection)item.Value)
                    {
                        if (collectionItem is IDictionary<string, object> dictionaryItem)
                        {
                            var nested = dictionaryItem.ToExpandoObject();
                            itemList.Add(nested);
                        }
                        else
                        {
                            itemList.Add(collectionItem);
                        }
                    }
                    expandoDictionary.Add(item.Key, itemList);
                }
                else
                {
                    // Strings land here because string is not an ICollection, so they are kept
                    // whole rather than split into characters.
                    expandoDictionary.Add(item);
                }
            }

            return expando;
        }
    }
}
