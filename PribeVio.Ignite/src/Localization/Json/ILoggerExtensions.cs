/*
 * Logs, at Debug level with event id 1, each location the JSON string localizer searched for a key
 * and the culture it used. The message template is compiled once in the static constructor through
 * LoggerMessage.Define and reused on every SearchedLocation call.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;

namespace PribeVio.Ignite.Localization.Json
{
    /// <summary>
    /// ILogger extensions for logging the lookups of the JSON string localizer.
    /// </summary>
    public static class ILoggerExtensions
    {
        private static readonly Action<ILogger, string, string, CultureInfo, Exception> _searchedLocation;

        static ILoggerExtensions()
        {
            _searchedLocation = LoggerMessage.Define<string, string, CultureInfo>(
                LogLevel.Debug,
                eventId: 1,
                formatString: "JsonStringLocalizer searched for '{Key}' in '{LocationSearched}' with culture '{Culture}'.");
        }

        public static void SearchedLocation(
            this ILogger logger,
            string key,
            string searchedLocation,
            CultureInfo culture)
        {
            // The trailing null is the exception argument; these entries never carry an exception.
            _searchedLocation(
                logger,
                key,
                searchedLocation,
                culture,
                null);
        }
    }
}
