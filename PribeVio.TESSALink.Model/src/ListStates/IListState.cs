/*
 * State of a list of the kind that ListType names: column order, hidden columns, grid state,
 * search criteria and filter references.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Locations;

namespace PribeVio.TESSALink.Model.ListStates
{
    public interface IListState : IAggregateRoot
    {
        string[] ColumnsOrder { get; }
        string ContextId { get; }
        IdNameValueObject FormTemplate { get; }
        IdNameValueObject FormType { get; }
        string[] HiddenColumns { get; }
        ListGridState ListGridState { get; }
        /// <summary>
        /// One of Asset, Form or Schedule.
        /// </summary>
        ListType ListType { get; }
        /// <summary>
        /// A full Location object, while the other filters are IdNameValueObject references.
        /// </summary>
        Location Location { get; }
        IdNameValueObject Manufacturer { get; }
        string Name { get; }
        IdNameValueObject Owner { get; }
        ListStateSearchCriteriaItem[] SearchCriteriaItems { get; }
    }
}
