// Stands in for Couchbase Lite: the storage behind a database. A database is a folder holding
// one JSON file per document, so its contents survive a restart of the program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Couchbase.Lite.Internal
{
    /// <summary>
    /// One stored document: its id, the row number it got when first saved (results without
    /// ORDER BY come in that order) and its body.
    /// </summary>
    internal sealed class StoredDocument
    {
        public StoredDocument(string id, long rowId, Dictionary<string, object> body)
        {
            Id = id;
            RowId = rowId;
            Body = body;
        }

        public string Id { get; }

        public long RowId { get; }

        /// <summary>
        /// Never changed after the document is stored: a save replaces the whole entry.
        /// </summary>
        public Dictionary<string, object> Body { get; }
    }

    /// <summary>
    /// The documents of one database folder, shared by every <see cref="Database"/> opened on
    /// that folder in this process, so that all of them see each other's writes.
    /// </summary>
    internal sealed class DocumentStore
    {
        private const string IndexFileName = "_indexes.json";

        private static readonly Dictionary<string, DocumentStore> OpenStores = new Dictionary<string, DocumentStore>(StringComparer.Ordinal);

        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Double
        };

        private readonly object _sync = new object();
        private readonly Dictionary<string, StoredDocument> _documents = new Dictionary<string, StoredDocument>(StringComparer.Ordinal);
        private readonly List<string> _indexes = new List<string>();
        private long _lastRowId;

        private DocumentStore(string path)
        {
            FolderPath = path;
        }

        public string FolderPath { get; }

        public static DocumentStore Open(string path)
        {
            var key = System.IO.Path.GetFullPath(path);

            lock (OpenStores)
            {
                if (OpenStores.TryGetValue(key, out var store))
                {
                    // A folder removed since (Database.Delete, Directory.Delete) is a new, empty
                    // database when opened again.
                    store.ClearIfRemoved();
                    return store;
                }

                store = new DocumentStore(key);
                store.Load();
                OpenStores[key] = store;
                return store;
            }
        }

        /// <summary>
        /// Removes the folder and every document. Databases still open on it see it empty; the
        /// next save creates the folder again.
        /// </summary>
        public void Drop()
        {
            lock (_sync)
            {
                if (Directory.Exists(FolderPath))
                {
                    Directory.Delete(FolderPath, true);
                }

                Clear();
            }
        }

        private void ClearIfRemoved()
        {
            lock (_sync)
            {
                if (!Directory.Exists(FolderPath))
                {
                    Clear();
                    Directory.CreateDirectory(FolderPath);
                }
            }
        }

        private void Clear()
        {
            _documents.Clear();
            _indexes.Clear();
            _lastRowId = 0;
        }

        public StoredDocument Get(string id)
        {
            lock (_sync)
            {
                return _documents.TryGetValue(id, out var document) ? document : null;
            }
        }

        /// <summary>
        /// A consistent view of all documents in row order; queries run on it without a lock.
        /// </summary>
        public IReadOnlyList<StoredDocument> Snapshot()
        {
            lock (_sync)
            {
                return _documents.Values.OrderBy(d => d.RowId).ToList();
            }
        }

        public void Put(string id, Dictionary<string, object> body)
        {
            lock (_sync)
            {
                long rowId = _documents.TryGetValue(id, out var existing) ? existing.RowId : ++_lastRowId;
                var document = new StoredDocument(id, rowId, body);
                WriteFile(FileName(document), JsonConvert.SerializeObject(body, Formatting.None));
                _documents[id] = document;
            }
        }

        public bool Remove(string id)
        {
            lock (_sync)
            {
                if (!_documents.TryGetValue(id, out var existing))
                {
                    return false;
                }

                var file = System.IO.Path.Combine(FolderPath, FileName(existing));
                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                _documents.Remove(id);
                return true;
            }
        }

        public IList<string> GetIndexes()
        {
            lock (_sync)
            {
                return _indexes.ToList();
            }
        }

        public void AddIndex(string name)
        {
            lock (_sync)
            {
                if (_indexes.Contains(name))
                {
                    return;
                }

                _indexes.Add(name);
                WriteFile(IndexFileName, JsonConvert.SerializeObject(_indexes));
            }
        }

        private static string FileName(StoredDocument document)
        {
            return document.RowId.ToString("D10", CultureInfo.InvariantCulture) + "_" + Uri.EscapeDataString(document.Id) + ".json";
        }

        private void WriteFile(string name, string contents)
        {
            Directory.CreateDirectory(FolderPath);
            var target = System.IO.Path.Combine(FolderPath, name);
            var temporary = target + ".tmp";
            File.WriteAllText(temporary, contents);
            File.Move(temporary, target, true);
        }

        private void Load()
        {
            Directory.CreateDirectory(FolderPath);

            var indexFile = System.IO.Path.Combine(FolderPath, IndexFileName);
            if (File.Exists(indexFile))
            {
                _indexes.AddRange(JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(indexFile)) ?? new List<string>());
            }

            foreach (var file in Directory.GetFiles(FolderPath, "*.json"))
            {
                var name = System.IO.Path.GetFileNameWithoutExtension(file);
                int separator = name.IndexOf('_');
                if (separator <= 0 || !long.TryParse(name.Substring(0, separator), NumberStyles.None, CultureInfo.InvariantCulture, out var rowId))
                {
                    continue;
                }

                var id = Uri.UnescapeDataString(name.Substring(separator + 1));
                var token = JsonConvert.DeserializeObject<JToken>(File.ReadAllText(file), ReadSettings);
                if (Values.Normalize(token) is Dictionary<string, object> body)
                {
                    _documents[id] = new StoredDocument(id, rowId, body);
                    _lastRowId = Math.Max(_lastRowId, rowId);
                }
            }
        }
    }
}
