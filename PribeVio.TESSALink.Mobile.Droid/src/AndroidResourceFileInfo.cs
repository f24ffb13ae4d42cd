using Android.App;
using Android.Content.Res;
using PribeVio.TESSALink;
using Microsoft.Extensions.FileProviders;
using System;
using System.IO;
using System.Linq;

namespace PribeVio.TESSALink.Mobile.Droid
{
    public class AndroidResourceFileInfo : IFileInfo
    {
        private readonly string _fileName;
        private readonly Android.Content.Context _context = Application.Context;

        public AndroidResourceFileInfo(string fileName)
        {
            // A null file name fails at construction, so every member can rely on a non-null name.
            _fileName = fileName ?? throw new TESSALinkException(nameof(fileName));
        }

        /// <summary>
        /// Only the top level of the asset folder is listed, so a name containing a folder path
        /// never reports as existing.
        /// </summary>
        public bool Exists => _context.Assets.List("").Contains(_fileName);

        public bool IsDirectory => false;

        /// <summary>
        /// Assets carry no timestamp, so the current time is reported instead.
        /// </summary>
        public DateTimeOffset LastModified => DateTime.UtcNow;

        /// <summary>
        /// Each call opens a new asset stream only to read its length, and closes it again.
        /// </summary>
        public long Length { get { using (var stream = CreateReadStream()) { return stream.Length; } } }

        public string Name => _fileName;

        /// <summary>
        /// Assets live inside the app package, not as files on disk, so there is no physical path:
        /// readers (the JSON configuration provider) then read through CreateReadStream.
        /// </summary>
        public string PhysicalPath => null;

        public Stream CreateReadStream()
        {
            return _context.Assets.Open(_fileName);
        }
    }
}
