/*
 * Answers ILocalizer lookups by passing each key to an injected IStringLocalizer.
 */
using System;
using Microsoft.Extensions.Localization;

namespace PribeVio.Ignite.Resources
{
    public class IgniteLocalizer : IIgniteLocalizer, ILocalizer
    {
        private readonly IStringLocalizer<IgniteLocalizer> _localizer;
        public IgniteLocalizer(IStringLocalizer<IgniteLocalizer> localizer)
        {
            // A null localizer throws here, at construction, instead of on the first lookup.
            _localizer = localizer ?? throw new Exception();
        }
        public string GetString(string key)
        {
            return _localizer[key];
        }
    }
}
