// Stands in for Couchbase Lite: query results. Each row reads as a JSON object keyed by column
// name, so a serialized result set is a JSON array of objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Couchbase.Lite.Query
{
    public interface IResultSet : IEnumerable<Result>, IDisposable
    {
        List<Result> AllResults();
    }

    /// <summary>
    /// One row: its columns in select order. A column whose value is MISSING is absent; a null
    /// value is kept.
    /// </summary>
    public sealed class Result : IReadOnlyDictionary<string, object>
    {
        private readonly List<KeyValuePair<string, object>> _columns = new List<KeyValuePair<string, object>>();

        internal Result(IEnumerable<KeyValuePair<string, object>> columns)
        {
            foreach (var column in columns)
            {
                int existing = _columns.FindIndex(c => c.Key == column.Key);
                if (existing >= 0)
                {
                    _columns[existing] = column;
                }
                else
                {
                    _columns.Add(column);
                }
            }
        }

        public int Count => _columns.Count;

        public IEnumerable<string> Keys => _columns.Select(c => c.Key);

        public IEnumerable<object> Values => _columns.Select(c => c.Value);

        public object this[string key] => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException(key);

        public bool ContainsKey(string key) => _columns.Any(c => c.Key == key);

        public bool TryGetValue(string key, out object value)
        {
            foreach (var column in _columns)
            {
                if (column.Key == key)
                {
                    value = column.Value;
                    return true;
                }
            }

            value = null;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _columns.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class ResultSet : IResultSet
    {
        private readonly List<Result> _results;

        public ResultSet(List<Result> results)
        {
            _results = results;
        }

        public List<Result> AllResults() => _results.ToList();

        public void Dispose()
        {
        }

        public IEnumerator<Result> GetEnumerator() => _results.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
