// Stands in for Syncfusion.DataSource.Extensions of the Syncfusion.Xamarin.DataSource package.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.DataSource.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on each item, over a copy, so the action may change the collection.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            foreach (var item in source.ToList())
                action(item);
        }
    }
}
