/*
 * Describes a saved list view: column order, hidden columns, grid state, search criteria and
 * optional filters for form template, form type, location, manufacturer and owner. ColumnsOrder,
 * ContextId, HiddenColumns, ListType, Name, SearchCriteriaItems and TenantId are Required. The
 * output form only adds an id.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.ListStates;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.ListStates
{
    public abstract class ListStateMessage<T> : Message<T>, IListStateMessage
    {
       /// <summary>
       /// Required on an array only rejects null, so an empty array passes validation.
       /// </summary>
       [Required]
       [JsonProperty("columnsOrder")]
       public string[] ColumnsOrder { get; set; }

       [Required]
       [JsonProperty("contextId")]
       public string ContextId { get; set; }

       [JsonProperty("formTemplate")]
       public IdNameValueObject FormTemplate { get; set; }

       [JsonProperty("formType")]
       public IdNameValueObject FormType { get; set; }

       [Required]
       [JsonProperty("hiddenColumns")]
       public string[] HiddenColumns { get; set; }

       [JsonProperty("listGridState")]
       public ListGridState ListGridState { get; set; }

       [Required]
       [JsonProperty("listType")]
       public ListType ListType { get; set; }

       /// <summary>
       /// Carries a full Location model rather than an id and name pair like the other filters.
       /// </summary>
       [JsonProperty("location")]
       public PribeVio.TESSALink.Model.Locations.Location Location { get; set; }

       [JsonProperty("manufacturer")]
       public IdNameValueObject Manufacturer { get; set; }

       [JsonProperty("owner")]
       public IdNameValueObject Owner { get; set; }

       [Required]
       [JsonProperty("name")]
       public string Name { get; set; }

       /// <summary>
       /// As with the column arrays, null fails validation but an empty list of criteria is
       /// accepted.
       /// </summary>
       [Required]
       [JsonProperty("searchCriteriaItems")]
       public ListStateSearchCriteriaItem[] SearchCriteriaItems { get; set; }

       [Required]
       [JsonProperty("tenantId")]
       public string TenantId { get; set; }
    }
}
