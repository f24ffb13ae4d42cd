/*
 * Maps text keys to translated strings held in a sorted dictionary parsed from JSON. The JSON can
 * come from the ResourceFile bytes, from JsonString, or from an embedded resource whose name is
 * ResourceFileNamePattern formatted with LocalCulture; LoadTranslationFile fills JsonString and
 * then parses it. Translate loads lazily, calling LoadDictionary while no dictionary exists, and
 * returns the key itself when it is missing or nothing could be loaded.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace PribeVio.TESSALink.ViewModels.Services.Translations
{
    public class TranslationService : ITranslationService
    {
        ILogger _logger;
        /// <summary>
        /// Stays null until a load succeeds, and Translate uses that null to decide whether to try
        /// loading again.
        /// </summary>
        SortedDictionary<string, string> Translations;
        string _localCulture;

        public Assembly AssemblyWithTranslationFiles { get; set; }
        public string LocalCulture 
        { 
            // Falls back to the current culture's name, for example en-US, whenever no culture has
            // been set.
            get => _localCulture != null ? _localCulture : CultureInfo.CurrentCulture.Name; 
            set => _localCulture = value; 
        }
        public byte[] ResourceFile { get; set; }
        public string JsonString { get; set; }
        public string ResourceFileNamePattern { get; set; }

        public void LoadDictionary()
        {
            // Load internally if no external translation dictionary codeset
            if (ResourceFile == null)
            {
                LoadDictionaryFromJsonString();
                return;
            }

            if (ResourceFile != null)
            {
                using (MemoryStream ms = new MemoryStream(ResourceFile))
                {
                    // An empty byte array leaves Translations unchanged, so a later Translate
                    // calls LoadDictionary again.
                    if (ms.Length > 0)
                    {
                        // The true flag lets the reader pick the encoding from a byte order mark,
                        // with UTF-8 otherwise.
                        using (StreamReader streamReader = new StreamReader(ms, true))
                        {
                            // Save Translations
                            Translations = JsonConvert.DeserializeObject<SortedDictionary<string, string>>(streamReader.ReadToEnd());
                        }
                    }
                }
            }
        }


        public void LoadDictionaryFromJsonString()
        {
            // A null or empty string leaves any existing dictionary in place.
            if (string.IsNullOrEmpty(JsonString))
                return;

            // Save Translations
            Translations = JsonConvert.DeserializeObject<SortedDictionary<string, string>>(JsonString);
        }


        public void LoadTranslationFile()
        {
            // The culture fills placeholder {0}; for example, pattern Strings.{0}.json with
            // culture de-DE gives Strings.de-DE.json.
            string manifestResourceFile = string.Format(ResourceFileNamePattern, LocalCulture);
            using (Stream stream = AssemblyWithTranslationFiles.GetManifestResourceStream(manifestResourceFile))
            {
                // A resource missing for this culture is skipped, leaving JsonString and
                // Translations as they were.
                if (stream != null)
                {
                    using (StreamReader streamReader = new StreamReader(stream, true))
                    {
                        JsonString = streamReader.ReadToEnd();
                    }
                    LoadDictionaryFromJsonString();
                }
            }
        }


        public string Translate(string value)
        {
            // Translate key if translation occured and return value if translations locale had not been registered
            if (Translations == null)
                LoadDictionary();

            // Null or empty keys come back unchanged, but only after a load has been attempted.
            if (string.IsNullOrEmpty(value))
                return value;

            // With {"Save":"Speichern"} loaded, Translate("Save") gives Speichern, while
            // Translate("save") gives save because the default string ordering tells case apart.
            return Translations != null && Translations.TryGetValue(value, out string translatedValue) ? translatedValue : value;
        }

    }
}
