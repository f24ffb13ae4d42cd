// Stands in for Couchbase Lite: documents and the mutable dictionary and array objects that
// make up their contents.
using System;
using System.Collections.Generic;
using Couchbase.Lite.Internal;

namespace Couchbase.Lite
{
    /// <summary>
    /// A document read from a database: an id and a JSON object.
    /// </summary>
    public class Document
    {
        internal Document(string id, Dictionary<string, object> body)
        {
            Id = id;
            Body = body;
        }

        public string Id { get; }

        internal Dictionary<string, object> Body { get; }

        /// <summary>
        /// The document's properties as plain nested dictionaries and lists.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            return (Dictionary<string, object>)Values.Copy(Body);
        }
    }

    /// <summary>
    /// A document to save: an id and the properties it is to hold.
    /// </summary>
    public sealed class MutableDocument : Document
    {
        public MutableDocument(string id, IDictionary<string, object> data)
            : base(string.IsNullOrEmpty(id) ? "-" + Guid.NewGuid().ToString("N") : id,
                   data == null ? new Dictionary<string, object>() : (Dictionary<string, object>)Values.Normalize(data))
        {
        }
    }

    /// <summary>
    /// A JSON object to place inside a document.
    /// </summary>
    public sealed class MutableDictionaryObject
    {
        public MutableDictionaryObject()
        {
        }

        public MutableDictionaryObject(IDictionary<string, object> dictionary)
        {
            if (dictionary != null)
            {
                foreach (var pair in dictionary)
                {
                    SetValue(pair.Key, pair.Value);
                }
            }
        }

        internal Dictionary<string, object> Content { get; } = new Dictionary<string, object>();

        public MutableDictionaryObject SetString(string key, string value)
        {
            return SetValue(key, value);
        }

        public MutableDictionaryObject SetValue(string key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            Content[key] = Values.Normalize(value);
            return this;
        }
    }

    /// <summary>
    /// A JSON array to place inside a document.
    /// </summary>
    public sealed class MutableArrayObject
    {
        internal List<object> Content { get; } = new List<object>();

        public MutableArrayObject AddDictionary(MutableDictionaryObject value)
        {
            return AddValue(value);
        }

        public MutableArrayObject AddString(string value)
        {
            return AddValue(value);
        }

        public MutableArrayObject AddValue(object value)
        {
            Content.Add(Values.Normalize(value));
            return this;
        }
    }
}
