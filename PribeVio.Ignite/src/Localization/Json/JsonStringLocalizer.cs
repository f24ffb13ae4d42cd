/*
 * Resolves localized text from per-culture JSON files by walking a fallback chain that is rebuilt
 * from the current UI culture on every lookup. GetCultureNames builds the chain and GetFileName
 * maps each culture name to a path. GetResources reads and parses each file once and caches the
 * result per path for the localizer's lifetime. The indexers and GetAllStrings walk the same
 * chain, so the first file in the chain that holds a key wins, and edits made to a file after its
 * first read are not seen.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PribeVio.Ignite.Localization.Json
{
    /// <summary>
    /// Looks a key up in "{base name}.{culture}.json" for the current UI culture, then its parent
    /// cultures, then the default culture, then "{base name}.json". Each file holds one JSON object
    /// of key/text pairs. A key found nowhere is returned as its own text, marked as not found.
    /// </summary>
    public class JsonStringLocalizer : IStringLocalizer
    {
        private readonly string _baseName;
        private readonly string _defaultCulture;
        private readonly ILogger _logger;
        /// <summary>
        /// Keyed by full file path. A missing file is cached as an empty dictionary, so it is not
        /// looked for again even if it is created later.
        /// </summary>
        private readonly ConcurrentDictionary<string, IReadOnlyDictionary<string, string>> _resources = new ConcurrentDictionary<string, IReadOnlyDictionary<string, string>>();
        private readonly string _resourcesPath;

        public JsonStringLocalizer(string resourcesPath, string baseName, string defaultCulture, ILogger logger)
        {
            _resourcesPath = resourcesPath;
            _baseName = baseName;
            _defaultCulture = defaultCulture;
            _logger = logger;
        }

        public LocalizedString this[string name]
        {
            get
            {
                var value = GetString(name, out var searchedLocation);
                // ResourceNotFound is true exactly when GetString returned null, and
                // SearchedLocation then holds the last path tried, which is the culture-neutral
                // file.
                return new LocalizedString(name, value ?? name, value == null, searchedLocation);
            }
        }

        public LocalizedString this[string name, params object[] arguments]
        {
            get
            {
                var localizedString = this[name];
                // Formatting uses CurrentCulture while the lookup used CurrentUICulture. For a
                // missing key the name itself becomes the format string, and string.Format throws
                // FormatException if the text has placeholders that the arguments cannot fill.
                return new LocalizedString(name, string.Format(CultureInfo.CurrentCulture, localizedString.Value, arguments), localizedString.ResourceNotFound, localizedString.SearchedLocation);
            }
        }

        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
        {
            // Without parents only the exact UI culture file is read. For example, "de-AT" reads
            // just "{base name}.de-AT.json", with no default-culture or neutral file.
            var cultureNames = includeParentCultures ? GetCultureNames() : new[] { CultureInfo.CurrentUICulture.Name };
            // A key already yielded by an earlier, more specific culture is skipped, so each key
            // appears once with its most specific text.
            var seen = new HashSet<string>();

            foreach (var cultureName in cultureNames)
            {
                var fileName = GetFileName(cultureName);
                foreach (var entry in GetResources(fileName))
                {
                    if (seen.Add(entry.Key))
                    {
                        yield return new LocalizedString(entry.Key, entry.Value, false, fileName);
                    }
                }
            }
        }

        private IEnumerable<string> GetCultureNames()
        {
            var names = new List<string>();

            // For "de-AT" this adds "de-AT" and then "de". The loop stops at the invariant
            // culture, whose Name is empty.
            for (var culture = CultureInfo.CurrentUICulture; culture != null && !string.IsNullOrEmpty(culture.Name); culture = culture.Parent)
            {
                names.Add(culture.Name);
            }

            // For example, UI culture de-AT with default culture "en" gives de-AT, de, en and then
            // the empty name. The default is not added twice when it is already in the chain.
            if (!string.IsNullOrEmpty(_defaultCulture) && !names.Contains(_defaultCulture))
            {
                names.Add(_defaultCulture);
            }

            // The empty name maps to "{base name}.json", the last fallback.
            names.Add(string.Empty);

            return names;
        }

        private string GetFileName(string cultureName)
        {
            var fileName = string.IsNullOrEmpty(cultureName) ? $"{_baseName}.json" : $"{_baseName}.{cultureName}.json";
            return Path.Combine(_resourcesPath, fileName);
        }

        private IReadOnlyDictionary<string, string> GetResources(string fileName)
        {
            // Under contention GetOrAdd may run the factory more than once, but only one result is
            // stored. If a file is malformed, JsonConvert throws and nothing is cached for that
            // path.
            return _resources.GetOrAdd(fileName, path =>
            {
                if (!File.Exists(path))
                {
                    return new Dictionary<string, string>();
                }

                // A file whose content is the JSON literal null deserializes to null and is
                // replaced by an empty dictionary.
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
            });
        }

        private string GetString(string name, out string searchedLocation)
        {
            searchedLocation = null;

            foreach (var cultureName in GetCultureNames())
            {
                searchedLocation = GetFileName(cultureName);
                _logger?.SearchedLocation(name, searchedLocation, CultureInfo.CurrentUICulture);

                if (GetResources(searchedLocation).TryGetValue(name, out var value))
                {
                    return value;
                }
            }

            return null;
        }
    }
}
