/*
 * Maps each search operation to the group saying which values it needs. SearchCriteriaItem uses
 * the group to validate its values when its operation is set. Comparison, text-match, In and NotIn
 * operations need Value1; Between needs at least one of two values; the null and empty checks take
 * none.
 */
namespace PribeVio.Ignite.Search
{
    #region Extension Methods
    public static class SearchCriteriaOperationExtensions
    {
        public static SearchCriteriaOperationGroup GetSearchCriteriaOperationGroup(this SearchCriteriaOperation searchCriteriaOperation)
        {
            switch (searchCriteriaOperation)
            {
                case SearchCriteriaOperation.Contains:
                case SearchCriteriaOperation.EndsWith:
                case SearchCriteriaOperation.Equal:
                case SearchCriteriaOperation.GreaterThan:
                case SearchCriteriaOperation.GreaterThanOrEqual:
                case SearchCriteriaOperation.LessThan:
                case SearchCriteriaOperation.LessThanOrEqual:
                case SearchCriteriaOperation.NotEqual:
                case SearchCriteriaOperation.StartsWith:
                case SearchCriteriaOperation.In:
                case SearchCriteriaOperation.NotIn:
                    // In and NotIn are checked only for a non-null Value1, the same as
                    // single-value comparisons.
                    return SearchCriteriaOperationGroup.FirstValueRequired;
                case SearchCriteriaOperation.Between:
                    // Between is satisfied by either value alone, so an item with only Value2 set
                    // is accepted.
                    return SearchCriteriaOperationGroup.OneValueRequired;
                case SearchCriteriaOperation.IsEmpty:
                case SearchCriteriaOperation.IsNotEmpty:
                case SearchCriteriaOperation.IsNotNull:
                case SearchCriteriaOperation.IsNotNullNorWhiteSpace:
                case SearchCriteriaOperation.IsNull:
                case SearchCriteriaOperation.IsNullOrWhiteSpace:
                    return SearchCriteriaOperationGroup.NoValuesRequired;
                // Any operation not listed here, None included, throws, so a new operation needs a
                // case here before an item can use it.
                default:
                    throw new InvalidSearchCriteriaException("Incorrect search criteria operation.");
            }
        }
    }
    #endregion
}
