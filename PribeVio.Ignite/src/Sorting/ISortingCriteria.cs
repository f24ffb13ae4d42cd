/*
 * Declares a sort specification over T that is built by chaining AddSortingCriteriaItem calls,
 * each returning the criteria itself. An item is passed directly or as a key selector with an
 * optional SortingType, and ApplyToQuery then applies the collected items to an IQueryable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PribeVio.Ignite;

namespace PribeVio.Ignite.Sorting
{
    public interface ISortingCriteria<T>
    {
        IReadOnlyCollection<ISortingCriteriaItem<T>> SortingCriteriaItems { get; }

        ISortingCriteria<T> AddSortingCriteriaItem(ISortingCriteriaItem<T> sortingCriteriaItem);

        ISortingCriteria<T> AddSortingCriteriaItem<TKey>(SortingType sortingType, Expression<Func<T, TKey>> orderBy);

        ISortingCriteria<T> AddSortingCriteriaItem<TKey>(Expression<Func<T, TKey>> orderBy);

        IQueryable<T> ApplyToQuery(IQueryable<T> query);
    }
}
