/*
 * Describes one search criterion: a property name, an operation, up to two values and an and/or
 * condition.
 */
namespace PribeVio.Ignite.Search
{
    public interface ISearchCriteriaItem
    {
        SearchCriteriaCondition Condition { get; }

        SearchCriteriaOperation Operation { get; }

        string PropertyName { get; }

        object Value1 { get; }

        object Value2 { get; }
    }
}
