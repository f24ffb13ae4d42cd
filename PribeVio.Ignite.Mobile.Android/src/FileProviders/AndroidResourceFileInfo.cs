using System;
using System.IO;
using System.Linq;

using Android.Content;

using Microsoft.Extensions.FileProviders;

namespace PribeVio.Ignite.Mobile.Android.FileProviders
{
    /// <summary>
    /// Exposes one file from the app's root asset folder to the file provider API.
    /// </summary>
    public class AndroidResourceFileInfo : IFileInfo
    {
        #region - Fields -

        private readonly string _fileName;

        private readonly Context _context = global::Android.App.Application.Context;

        #endregion

        #region - Constructors -

        public AndroidResourceFileInfo(string fileName)
        {
            _fileName = fileName ?? throw new IgniteException(nameof(fileName));
        }

        #endregion

        #region - Properties -

        /// <summary>
        /// Only the top level of assets is listed, so names with subfolders never exist here.
        /// </summary>
        public bool Exists => _context.Assets.List(string.Empty).Contains(_fileName);

        public bool IsDirectory => false;

        /// <summary>
        /// Assets carry no timestamp, so every read reports the current time.
        /// </summary>
        public DateTimeOffset LastModified => DateTime.UtcNow;

        /// <summary>
        /// Opens a new asset stream on each call only to read its length, and closes it again.
        /// </summary>
        public long Length { get { using (var stream = CreateReadStream()) { return stream.Length; } } }

        public string Name => _fileName;

        /// <summary>
        /// Assets live inside the app package, not as files on disk, so there is no physical path:
        /// readers (the JSON configuration provider) then read through CreateReadStream.
        /// </summary>
        public string PhysicalPath => null;

        #endregion

        #region - Methods -

        public Stream CreateReadStream()
        {
            return _context.Assets.Open(_fileName);
        }

        #endregion
    }
}
