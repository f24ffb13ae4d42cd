using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PribeVio.Ignite.Extensions
{
    /// <summary>
    /// DeepClone copies an object graph so that edits to the copy never reach the original (the
    /// snapshot a page restores on cancel). Every public read/write property is copied, including
    /// those left out of JSON (e.g. attachment bytes); nested objects, arrays and lists are copied
    /// in turn, while strings, primitives, enums and other immutable values are shared. A graph
    /// that refers back to itself keeps that shape in the copy.
    /// </summary>
    public static class ObjectExtensions
    {
        public static T DeepClone<T>(this T source) where T : class
        {
            return (T)Clone(source, new Dictionary<object, object>(System.Collections.Generic.ReferenceEqualityComparer.Instance));
        }

        private static object Clone(object source, IDictionary<object, object> copies)
        {
            if (source == null)
            {
                return null;
            }

            var type = source.GetType();
            if (type.IsValueType || type == typeof(string) || type == typeof(Type) || source is Delegate)
            {
                return source;
            }

            if (copies.TryGetValue(source, out var existing))
            {
                return existing;
            }

            if (source is Array array)
            {
                var arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                copies[source] = arrayCopy;
                for (int i = 0; i < array.Length; i++)
                {
                    arrayCopy.SetValue(Clone(array.GetValue(i), copies), i);
                }

                return arrayCopy;
            }

            var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            copies[source] = copy;

            if (source is IList list && copy is IList listCopy && !type.IsArray)
            {
                foreach (var item in list)
                {
                    listCopy.Add(Clone(item, copies));
                }
            }
            else if (source is IDictionary dictionary && copy is IDictionary dictionaryCopy)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    dictionaryCopy[Clone(entry.Key, copies)] = Clone(entry.Value, copies);
                }
            }

            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(x => x.CanRead && x.CanWrite && x.GetIndexParameters().Length == 0 && x.GetSetMethod() != null))
            {
                property.SetValue(copy, Clone(property.GetValue(source), copies));
            }

            return copy;
        }
    }
}
