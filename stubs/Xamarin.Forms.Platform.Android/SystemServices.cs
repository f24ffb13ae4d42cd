// Stands in for the services Xamarin.Forms.Platform.Android registers with Xamarin.Forms' DependencyService: the
// platform's built-in text styles (Device.Styles) and the store of Application.Properties.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The text styles of the Android platform, by the keys of Device.Styles.</summary>
    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // These are fixed sizes with no font attributes, whereas Xamarin.Forms on Android
            // builds these styles from the text appearances of the activity's theme.
            var dictionary = new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = TextStyle(24, FontAttributes.None),
                [Device.Styles.SubtitleStyleKey] = TextStyle(16, FontAttributes.None),
                [Device.Styles.BodyStyleKey] = TextStyle(14, FontAttributes.None),
                [Device.Styles.CaptionStyleKey] = TextStyle(12, FontAttributes.None),
                [Device.Styles.ListItemTextStyleKey] = TextStyle(16, FontAttributes.None),
                [Device.Styles.ListItemDetailTextStyleKey] = TextStyle(14, FontAttributes.None),
            };
            return dictionary;
        }

        private static Style TextStyle(double size, FontAttributes attributes)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
            style.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = attributes });
            return style;
        }
    }

    /// <summary>Keeps Application.Properties in the app's private files, serialized as Xamarin.Forms does on Android.</summary>
    internal sealed class Deserializer : IDeserializer
    {
        private const string PropertyStoreFile = "PropertyStore.forms";

        public async Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var store = Device.PlatformServices.GetUserStoreForApplication();
            if (!await store.GetFileExistsAsync(PropertyStoreFile).ConfigureAwait(false)) return null;
            using (var stream = await store.OpenFileAsync(PropertyStoreFile, FileMode.Open, FileAccess.Read).ConfigureAwait(false))
            {
                if (stream.Length == 0) return null;
                using (var reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
                {
                    var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                    try
                    {
                        return (IDictionary<string, object>)serializer.ReadObject(reader);
                    }
                    catch (SerializationException)
                    {
                        // A store written by an incompatible version is dropped, as on Android.
                        return null;
                    }
                }
            }
        }

        public async Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            properties = new Dictionary<string, object>(properties);
            var store = Device.PlatformServices.GetUserStoreForApplication();
            using (var stream = await store.OpenFileAsync(PropertyStoreFile + ".tmp", FileMode.Create, FileAccess.Write).ConfigureAwait(false))
            using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
            {
                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                serializer.WriteObject(writer, properties);
                writer.Flush();
            }
            var dir = ((Java.IO.File)Forms.Context.FilesDir).Path;
            File.Move(Path.Combine(dir, PropertyStoreFile + ".tmp"), Path.Combine(dir, PropertyStoreFile), true);
        }
    }
}
