/*
 * Holds one key-selector expression with its sort direction and applies it to a query through the
 * four LINQ ordering operators. SortingType is stored so that SortingCriteria can choose which
 * Apply method to call; the Apply methods themselves do not read it.
 */
using System.Linq;
using System.Linq.Expressions;

namespace PribeVio.Ignite.Sorting
{
    public class SortingCriteriaItem<T, U> : ISortingCriteriaItem<T>
    {
        private SortingCriteriaItem()
        {
        }

        public Expression<System.Func<T, U>> TypedExpression { get; private set; }

        /// <summary>
        /// Same object as TypedExpression, typed as a plain Expression without the key type.
        /// </summary>
        public Expression Expression { get; private set; }

        public SortingType SortingType { get; private set; }

        public static SortingCriteriaItem<T, U> CreateNew(SortingType sortingType, Expression<System.Func<T, U>> expression)
        {
            // A null expression throws here at creation, so the Apply methods can rely on
            // TypedExpression being set.
            SortingCriteriaItem<T, U> sortingCriteriaItem = new SortingCriteriaItem<T, U>()
            {
                TypedExpression = expression ?? throw new IgniteException("Expression cannot be null."),
                SortingType = sortingType
            };

            sortingCriteriaItem.Expression = sortingCriteriaItem.TypedExpression;

            return sortingCriteriaItem;
        }

        public IOrderedQueryable<T> ApplyOrderBy(IQueryable<T> query)
        {
            return query.OrderBy(TypedExpression);
        }

        public IOrderedQueryable<T> ApplyOrderByDescending(IQueryable<T> query)
        {
            return query.OrderByDescending(TypedExpression);
        }

        public IOrderedQueryable<T> ApplyThenBy(IOrderedQueryable<T> query)
        {
            return query.ThenBy(TypedExpression);
        }

        public IOrderedQueryable<T> ApplyThenByDescending(IOrderedQueryable<T> query)
        {
            return query.ThenByDescending(TypedExpression);
        }
    }
}
