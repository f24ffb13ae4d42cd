// Stands in for the Android.Net and Android.Provider bindings of Mono.Android: URIs and the settings
// screens' action names.
using System;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        public abstract string Scheme { get; }

        public abstract string Path { get; }

        public abstract string Host { get; }

        public static Uri Parse(string uriString) => new StringUri(uriString);

        /// <summary>A file: URI for the file's absolute path, with the path's special characters escaped.</summary>
        public static Uri FromFile(Java.IO.File file)
        {
            var builder = new UriBuilder { Scheme = "file", Host = string.Empty, Path = file.AbsolutePath };
            return new StringUri(builder.Uri.AbsoluteUri);
        }

        private sealed class StringUri : Uri
        {
            private readonly string _value;
            private readonly System.Uri _parsed;

            public StringUri(string value)
            {
                // A null string throws ArgumentNullException in this stub, while Android's
                // Uri.parse throws a Java NullPointerException.
                _value = value ?? throw new ArgumentNullException(nameof(value));
                System.Uri.TryCreate(value, UriKind.Absolute, out _parsed);
            }

            public override string Scheme => _parsed?.Scheme ?? (_value.Contains(':') ? _value.Substring(0, _value.IndexOf(':')) : null);

            public override string Path => _parsed != null ? System.Uri.UnescapeDataString(_parsed.AbsolutePath) : _value;

            public override string Host => _parsed?.Host;

            public override string ToString() => _value;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionSettings = "android.settings.SETTINGS";
    }
}
