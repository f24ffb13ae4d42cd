using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.ListStates;

namespace PribeVio.TESSALink.WebApi.Messages.ListStates
{
    /// <summary>
    /// Fields of the list state message, shared by its input and output forms.
    /// </summary>
    public interface IListStateMessage : IMessage
    {
        string[] ColumnsOrder { get; set; }
        string ContextId { get; set; }
        IdNameValueObject FormTemplate { get; set; }
        IdNameValueObject FormType { get; set; }
        string[] HiddenColumns { get; set; }
        ListGridState ListGridState { get; set; }
        ListType ListType { get; set; }
        PribeVio.TESSALink.Model.Locations.Location Location { get; set; }
        IdNameValueObject Manufacturer { get; set; }
        IdNameValueObject Owner { get; set; }
        string Name { get; set; }
        ListStateSearchCriteriaItem[] SearchCriteriaItems { get; set; }
        string TenantId { get; set; }
    }
}
