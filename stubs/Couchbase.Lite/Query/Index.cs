// Stands in for Couchbase Lite: index definitions. The stand-in records an index by name; it
// changes no query result.
using System;
using System.Linq;

namespace Couchbase.Lite.Query
{
    /// <summary>
    /// Only value indexes on plain properties can be described here. Couchbase Lite also offers
    /// full-text indexes and value index items built from any expression.
    /// </summary>
    public interface IIndex
    {
    }

    public interface IValueIndex : IIndex
    {
    }

    public interface IValueIndexItem
    {
    }

    public static class IndexBuilder
    {
        public static IValueIndex ValueIndex(params IValueIndexItem[] items)
        {
            if (items == null || items.Length == 0 || items.Any(i => i == null))
            {
                throw new ArgumentException("A value index needs at least one item.", nameof(items));
            }

            return new ValueIndexDefinition(items.Cast<ValueIndexItemDefinition>().ToArray());
        }
    }

    public static class ValueIndexItem
    {
        public static IValueIndexItem Property(string property)
        {
            return new ValueIndexItemDefinition((PropertyNode)Expression.Property(property));
        }
    }

    internal sealed class ValueIndexItemDefinition : IValueIndexItem
    {
        public ValueIndexItemDefinition(PropertyNode property)
        {
            Property = property;
        }

        public PropertyNode Property { get; }

        public override string ToString() => Property.ToString();
    }

    internal sealed class ValueIndexDefinition : IValueIndex
    {
        public ValueIndexDefinition(ValueIndexItemDefinition[] items)
        {
            Items = items;
        }

        public ValueIndexItemDefinition[] Items { get; }

        public override string ToString() => "[" + string.Join(",", Items.Select(i => i.ToString())) + "]";
    }
}
