/*
 * Collects ordering steps in insertion order and replays them onto an IQueryable as OrderBy and
 * ThenBy calls. Callers start with CreateNew and chain the AddSortingCriteriaItem overloads, which
 * wrap each key expression in a SortingCriteriaItem. ApplyToQuery then walks the stored items, and
 * each item adds its own ordering call to the query.
 */
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.Ignite.Sorting
{
    public class SortingCriteria<T> : ISortingCriteria<T>
    {
        private List<ISortingCriteriaItem<T>> _sortingCriteriaItems;

        private SortingCriteria()
        {
            _sortingCriteriaItems = new List<ISortingCriteriaItem<T>>();
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored list through it.
        /// </summary>
        public IReadOnlyCollection<ISortingCriteriaItem<T>> SortingCriteriaItems => _sortingCriteriaItems.ToArray();

        public static SortingCriteria<T> CreateNew()
        {
            return new SortingCriteria<T>();
        }

        public ISortingCriteria<T> AddSortingCriteriaItem(ISortingCriteriaItem<T> sortingCriteriaItem)
        {
            _sortingCriteriaItems.Add(sortingCriteriaItem);

            return this;
        }

        public ISortingCriteria<T> AddSortingCriteriaItem<TKey>(SortingType sortingType, System.Linq.Expressions.Expression<System.Func<T, TKey>> orderBy)
        {
            SortingCriteriaItem<T, TKey> sortingCriteriaItem = SortingCriteriaItem<T, TKey>.CreateNew(sortingType, orderBy);

            return AddSortingCriteriaItem(sortingCriteriaItem);
        }

        public ISortingCriteria<T> AddSortingCriteriaItem<TKey>(System.Linq.Expressions.Expression<System.Func<T, TKey>> orderBy)
        {
            // Defaults to OrderByAscending, so each call with this overload starts a new primary
            // sort rather than adding a tie-breaker.
            return AddSortingCriteriaItem<TKey>(SortingType.OrderByAscending, orderBy);
        }

        public IQueryable<T> ApplyToQuery(IQueryable<T> query)
        {
            // Items are applied in the order they were added; e.g. [OrderByAscending Name,
            // ThenByDescending Age] gives query.OrderBy(Name).ThenByDescending(Age).
            foreach (var item in SortingCriteriaItems)
            {
                switch (item.SortingType)
                {
                    case SortingType.OrderByAscending:
                        query = item.ApplyOrderBy(query);
                        break;
                    case SortingType.OrderByDescending:
                        query = item.ApplyOrderByDescending(query);
                        break;
                    case SortingType.ThenByAscending:
                        // ThenBy steps expect the query built so far to be ordered, which holds
                        // when an OrderBy step came earlier in the list.
                        query = item.ApplyThenBy(query as IOrderedQueryable<T>);
                        break;
                    case SortingType.ThenByDescending:
                        query = item.ApplyThenByDescending(query as IOrderedQueryable<T>);
                        break;
                }
            }

            return query;
        }
    }
}
