/*
 * Declares one sort key that can apply itself as OrderBy, OrderByDescending, ThenBy or
 * ThenByDescending; as LINQ requires, the ThenBy forms take an already ordered query.
 */
using System.Linq;
using System.Linq.Expressions;

namespace PribeVio.Ignite.Sorting
{
    public interface ISortingCriteriaItem<T>
    {
        SortingType SortingType { get; }

        IOrderedQueryable<T> ApplyOrderBy(IQueryable<T> query);

        IOrderedQueryable<T> ApplyOrderByDescending(IQueryable<T> query);

        IOrderedQueryable<T> ApplyThenBy(IOrderedQueryable<T> query);

        IOrderedQueryable<T> ApplyThenByDescending(IOrderedQueryable<T> query);

        Expression Expression { get; }
    }
}
