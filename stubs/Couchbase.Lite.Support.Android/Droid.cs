// Stands in for Couchbase.Lite.Support.Droid of the Couchbase.Lite.Support.Android package.
using System;
using Android.Content;

namespace Couchbase.Lite.Support
{
    /// <summary>
    /// Readies Couchbase Lite on an Android device. It must run before the app opens a database: it keeps the
    /// application context and makes the app's files folder (where Android lets an app keep its databases)
    /// ready for use.
    /// </summary>
    public static class Droid
    {
        private static readonly object Gate = new object();

        /// <summary>The application context Couchbase Lite was activated with; null before activation.</summary>
        public static Context Context { get; private set; }

        /// <summary>The app's private files folder on the device, taken from the context at activation.</summary>
        public static string FilesDirectory { get; private set; }

        public static bool IsActivated
        {
            get
            {
                lock (Gate) return Context != null;
            }
        }

        public static void Activate(Context context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            lock (Gate)
            {
                // Activating again (a new activity instance) keeps the first context, as the library does.
                if (Context != null)
                    return;

                var filesDir = context.FilesDir?.AbsolutePath;
                if (string.IsNullOrEmpty(filesDir))
                    throw new InvalidOperationException("The context has no files folder for Couchbase Lite's databases.");

                System.IO.Directory.CreateDirectory(filesDir);
                FilesDirectory = filesDir;
                Context = context.ApplicationContext ?? context;
            }
        }
    }
}
