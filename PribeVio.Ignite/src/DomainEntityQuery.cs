using System;
using System.Linq;
using System.Linq.Expressions;
using PribeVio.Ignite.Sorting;

namespace PribeVio.Ignite
{
    /// <summary>
    /// Domain Object that defines how a domain entity is queried, used for pagination
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DomainEntityQuery<T>
    {
        /// <summary>
        /// The constructor is private so that every query passes through one of the CreateNew
        /// factories and their null checks.
        /// </summary>
        private DomainEntityQuery()
        {

        }

        /// <summary>
        /// Expression that defines how a domain entity should be filtered
        /// </summary>
        public Expression<Func<T, bool>> Predicate { get; private set; }

        /// <summary>
        /// Sorting Criteria that defines how the query should be sorted
        /// </summary>
        public ISortingCriteria<T> SortingCriteria { get; private set; }

        /// <summary>
        /// Set only by the IQueryable factory; a query built that way leaves Predicate and
        /// SortingCriteria null, and the other factories leave this null.
        /// </summary>
        public IQueryable<T> Query { get; private set; }

        /// <summary>
        /// Returns a new Domain Entity Query
        /// </summary>
        /// <param name="predicate"></param>
        /// <param name="sortingCriteria"></param>
        /// <returns></returns>
        public static DomainEntityQuery<T> CreateNew(Expression<Func<T, bool>> predicate, ISortingCriteria<T> sortingCriteria)
        {
            // A query needs at least one of the two; either alone is accepted, and the other stays
            // null.
            if (predicate == null && sortingCriteria == null)
            {
                throw new IgniteException("Either predicate or Sorting Criteria are required.");
            }

            DomainEntityQuery<T> query = new DomainEntityQuery<T>
            {
                Predicate = predicate,
                SortingCriteria = sortingCriteria
            };

            return query;
        }

        /// <summary>
        /// Wraps an existing queryable instead of a predicate and sorting pair.
        /// </summary>
        public static DomainEntityQuery<T> CreateNew(IQueryable<T> queryable)
        {
            if (queryable == null)
            {
                throw new IgniteException("Queryable cannot be null.");
            }

            return new DomainEntityQuery<T> { Query = queryable };
        }

        public static DomainEntityQuery<T> CreateNew(Expression<Func<T, bool>> predicate)
        {
            // Passing a null predicate here throws, because sorting criteria is null as well.
            return CreateNew(predicate, null);
        }

        public static DomainEntityQuery<T> CreateNew(ISortingCriteria<T> sortingCriteria)
        {
            // Passing null sorting criteria here throws, because the predicate is null as well.
            return CreateNew(null, sortingCriteria);
        }        
    }
}
