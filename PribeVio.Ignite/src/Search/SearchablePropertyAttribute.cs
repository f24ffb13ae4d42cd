/*
 * Data-free marker attribute for properties; at most one may be applied to each property.
 */
using System;

namespace PribeVio.Ignite.Search
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SearchablePropertyAttribute : Attribute
    {
        public SearchablePropertyAttribute()
        {
        }
    }
}
