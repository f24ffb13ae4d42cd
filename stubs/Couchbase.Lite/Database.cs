// Stands in for Couchbase Lite: Database, DatabaseConfiguration and EncryptionKey. A database
// is a folder of JSON documents named "<name>.cblite2" inside the configured directory.
using System;
using System.Collections.Generic;
using Couchbase.Lite.Internal;
using Couchbase.Lite.Query;

namespace Couchbase.Lite
{
    /// <summary>
    /// Where a database lives and the key it is opened with.
    /// </summary>
    public sealed class DatabaseConfiguration
    {
        public string Directory { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "CouchbaseLite");

        /// <summary>
        /// Accepted and ignored: the stand-in keeps its documents as plain JSON.
        /// </summary>
        public EncryptionKey EncryptionKey { get; set; }
    }

    /// <summary>
    /// A database encryption key made from a password. The stand-in does not encrypt.
    /// </summary>
    public sealed class EncryptionKey
    {
        public EncryptionKey(string password)
        {
            Password = password;
        }

        internal string Password { get; }
    }

    public sealed class Database
    {
        private readonly DocumentStore _store;
        private bool _deleted;

        /// <summary>
        /// Opens the named database in the configured directory, creating it when it does not
        /// exist; documents saved before (also by an earlier run) are there again.
        /// </summary>
        public Database(string name, DatabaseConfiguration configuration = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A database name is required.", nameof(name));
            }

            Name = name;
            Config = configuration ?? new DatabaseConfiguration();
            Path = FolderOf(name, Config.Directory) + System.IO.Path.DirectorySeparatorChar;
            _store = DocumentStore.Open(Path);
        }

        public DatabaseConfiguration Config { get; }

        public string Name { get; }

        /// <summary>
        /// The folder that holds the database's files.
        /// </summary>
        public string Path { get; }

        public static bool Exists(string name, string directory)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A database name is required.", nameof(name));
            }

            return System.IO.Directory.Exists(FolderOf(name, directory ?? new DatabaseConfiguration().Directory));
        }

        /// <summary>
        /// Accepted and ignored: the stand-in keeps its documents as plain JSON.
        /// </summary>
        public void ChangeEncryptionKey(EncryptionKey key)
        {
            CheckOpen();
        }

        public void CreateIndex(string name, IIndex index)
        {
            CheckOpen();

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("An index name is required.", nameof(name));
            }

            if (index == null)
            {
                throw new ArgumentNullException(nameof(index));
            }

            _store.AddIndex(name);
        }

        /// <summary>
        /// Deletes the database: its folder and every document in it. This object cannot be used
        /// afterwards; another one open on the same database sees it empty.
        /// </summary>
        public void Delete()
        {
            CheckOpen();
            _deleted = true;
            _store.Drop();
        }

        /// <summary>
        /// Deletes one document; later reads of its id give null.
        /// </summary>
        public void Delete(Document document)
        {
            CheckOpen();

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            _store.Remove(document.Id);
        }

        /// <summary>
        /// Returns the document with the given id, or null when there is none.
        /// </summary>
        public Document GetDocument(string id)
        {
            CheckOpen();

            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            var stored = _store.Get(id);
            return stored == null ? null : new Document(stored.Id, stored.Body);
        }

        /// <summary>
        /// A query written as SQL++ (N1QL) text; its FROM names this database.
        /// </summary>
        public IQuery CreateQuery(string queryExpression)
        {
            CheckOpen();
            return new TextQuery(this, queryExpression);
        }

        public IList<string> GetIndexes()
        {
            CheckOpen();
            return _store.GetIndexes();
        }

        /// <summary>
        /// Runs the action; each save inside it is written as it happens.
        /// </summary>
        public void InBatch(Action action)
        {
            CheckOpen();

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            action();
        }

        /// <summary>
        /// Stores the document under its id, replacing any document with the same id.
        /// </summary>
        public void Save(MutableDocument document)
        {
            CheckOpen();

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var body = (Dictionary<string, object>)Values.Normalize(document.Body);
            _store.Put(document.Id, body);
        }

        internal DocumentStore Store
        {
            get
            {
                CheckOpen();
                return _store;
            }
        }

        private static string FolderOf(string name, string directory)
        {
            return System.IO.Path.Combine(directory, name + ".cblite2");
        }

        private void CheckOpen()
        {
            if (_deleted)
            {
                throw new InvalidOperationException("Attempt to perform an operation on a closed database.");
            }
        }
    }
}
