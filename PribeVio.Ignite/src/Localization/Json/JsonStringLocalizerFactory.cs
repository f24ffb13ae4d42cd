/*
 * Builds and caches JsonStringLocalizer instances, one per combined resources path and base name,
 * so repeated Create calls share one localizer and its file cache. GetResourcesPath resolves the
 * directory: a relative ResourcesPath is placed under the location when one is given, and a result
 * that is still relative is anchored at AppContext.BaseDirectory.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.IO;

namespace PribeVio.Ignite.Localization.Json
{
    /// <summary>
    /// Creates localizers that read their strings from JSON files named
    /// "{base name}.{culture}.json" under LocalizationOptions.ResourcesPath (relative paths are
    /// taken from the application's base directory). The base name of a type is its name.
    /// </summary>
    public class JsonStringLocalizerFactory : IStringLocalizerFactory
    {
        private readonly ConcurrentDictionary<string, JsonStringLocalizer> _localizers = new ConcurrentDictionary<string, JsonStringLocalizer>();
        private readonly ILoggerFactory _loggerFactory;
        private readonly LocalizationOptions _options;

        public JsonStringLocalizerFactory(IOptions<LocalizationOptions> localizationOptions, ILoggerFactory loggerFactory = null)
        {
            // Missing options fall back to a default LocalizationOptions, and a missing logger
            // factory falls back to a no-op one, so every localizer gets a non-null logger.
            _options = localizationOptions?.Value ?? new LocalizationOptions();
            _loggerFactory = loggerFactory ?? NullLoggerFactory.Instance;
        }

        public IStringLocalizer Create(Type resourceSource)
        {
            // Only the short type name is used, so types with the same name in different
            // namespaces share one localizer and one set of files.
            return Create(resourceSource.Name, null);
        }

        public IStringLocalizer Create(string baseName, string location)
        {
            var resourcesPath = GetResourcesPath(location);

            return _localizers.GetOrAdd(Path.Combine(resourcesPath, baseName), _ =>
                new JsonStringLocalizer(resourcesPath, baseName, _options.DefaultCulture, _loggerFactory.CreateLogger<JsonStringLocalizer>()));
        }

        private string GetResourcesPath(string location)
        {
            var resourcesPath = _options.ResourcesPath ?? string.Empty;

            if (!string.IsNullOrEmpty(location) && !Path.IsPathRooted(resourcesPath))
            {
                // For example, location "Plugins" with ResourcesPath "Resources" gives
                // "Plugins/Resources", which is then anchored at the base directory. A rooted
                // ResourcesPath ignores location.
                resourcesPath = Path.Combine(location, resourcesPath);
            }

            return Path.IsPathRooted(resourcesPath) ? resourcesPath : Path.Combine(AppContext.BaseDirectory, resourcesPath);
        }
    }
}
