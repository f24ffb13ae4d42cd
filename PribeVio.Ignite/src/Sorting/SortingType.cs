/*
 * Lists sort directions, split into a primary order and a secondary then-by order.
 */
namespace PribeVio.Ignite.Sorting
{
    public enum SortingType
    {
        OrderByAscending,
        OrderByDescending,
        ThenByAscending,
        ThenByDescending
    }
}
