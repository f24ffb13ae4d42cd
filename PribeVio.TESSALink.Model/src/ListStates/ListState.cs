/*
 * Holds one saved list view as an aggregate root, with every property stored in a private field
 * and set through SetProperty. Because the constructor is internal, new instances come only
 * through CreateNew. CreateNew fixes the tenant, then hands the source to Update, which copies the
 * view fields onto this instance and returns it so the two calls chain. As built by the
 * constructor or by Update, ColumnsOrder, HiddenColumns and SearchCriteriaItems are never null,
 * which their Required attributes expect.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.ListStates
{
    /// <summary>
    /// A saved view of a list (assets, forms or schedules): its name, columns, grid state and the
    /// filters chosen. The name is unique per tenant and list type.
    /// </summary>
    public class ListState : DomainEntity, IListState, IAggregateRoot
    {
        /// <summary>
        /// Column keys in display order; empty, never null, after construction or Update.
        /// </summary>
        private string[] _columnsOrder;
        private string _contextId;
        private IdNameValueObject _formTemplate;
        private IdNameValueObject _formType;
        /// <summary>
        /// Same empty-not-null rule as _columnsOrder.
        /// </summary>
        private string[] _hiddenColumns;
        private ListGridState _listGridState;
        private ListType _listType;
        private Location _location;
        private IdNameValueObject _manufacturer;
        private string _name;
        private IdNameValueObject _owner;
        private ListStateSearchCriteriaItem[] _searchCriteriaItems;
        /// <summary>
        /// Backs the TenantId that hides the base class's member through the new modifier; code
        /// reading TenantId through a DomainEntity reference reaches the base member, not this
        /// field.
        /// </summary>
        private string _tenantId;

        /// <summary>
        /// Internal, so callers outside the assembly go through CreateNew; the three Required
        /// arrays start empty rather than null.
        /// </summary>
        internal ListState() : base()
        {
            ColumnsOrder = new string[0];
            HiddenColumns = new string[0];
            SearchCriteriaItems = new ListStateSearchCriteriaItem[0];
        }

        [Required]
        [JsonProperty("columnsOrder")]
        public string[] ColumnsOrder
        {
            get { return _columnsOrder; }
            set { SetProperty(ref _columnsOrder, value); }
        }

        [Required]
        [JsonProperty("contextId")]
        public string ContextId
        {
            get { return _contextId; }
            set { SetProperty(ref _contextId, value); }
        }

        [JsonProperty("formTemplate")]
        public IdNameValueObject FormTemplate
        {
            get { return _formTemplate; }
            set { SetProperty(ref _formTemplate, value); }
        }

        [JsonProperty("formType")]
        public IdNameValueObject FormType
        {
            get { return _formType; }
            set { SetProperty(ref _formType, value); }
        }

        [Required]
        [JsonProperty("hiddenColumns")]
        public string[] HiddenColumns
        {
            get { return _hiddenColumns; }
            set { SetProperty(ref _hiddenColumns, value); }
        }

        [JsonProperty("listGridState")]
        public ListGridState ListGridState
        {
            get { return _listGridState; }
            set { SetProperty(ref _listGridState, value); }
        }

        [Required]
        [JsonProperty("listType")]
        public ListType ListType
        {
            get { return _listType; }
            set { SetProperty(ref _listType, value); }
        }

        [JsonProperty("location")]
        public Location Location
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        [JsonProperty("manufacturer")]
        public IdNameValueObject Manufacturer
        {
            get { return _manufacturer; }
            set { SetProperty(ref _manufacturer, value); }
        }

        [Required]
        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        [JsonProperty("owner")]
        public IdNameValueObject Owner
        {
            get { return _owner; }
            set { SetProperty(ref _owner, value); }
        }

        [Required]
        [JsonProperty("searchCriteriaItems")]
        public ListStateSearchCriteriaItem[] SearchCriteriaItems
        {
            get { return _searchCriteriaItems; }
            set { SetProperty(ref _searchCriteriaItems, value); }
        }

        /// <summary>
        /// ReferencedDomainEntity links this id to Tenant.
        /// </summary>
        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public new string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        /// <summary>
        /// Copies a saved view into the given tenant. The id is given by the repository on add.
        /// </summary>
        public static ListState CreateNew(string tenantId, IListState listState)
        {
            // A null source throws TESSALinkException carrying the parameter name before any
            // instance is built.
            if (listState == null)
            {
                throw new TESSALinkException(nameof(listState));
            }

            // The tenant is set first and Update never touches it, so the result always belongs to
            // tenantId, whatever tenant the source came from.
            var newListState = new ListState() { TenantId = tenantId };
            return newListState.Update(listState);
        }

        /// <summary>
        /// Takes every field of the given view; the tenant and the id stay as they were.
        /// </summary>
        public ListState Update(IListState listState)
        {
            if (listState == null)
            {
                throw new TESSALinkException(nameof(listState));
            }

            // Null arrays in the source become empty ones, so a source with ColumnsOrder null
            // yields a ColumnsOrder of length 0; the other fields, ContextId and Name included,
            // are taken as they are, nulls too.
            ColumnsOrder = listState.ColumnsOrder ?? new string[0];
            ContextId = listState.ContextId;
            FormTemplate = listState.FormTemplate;
            FormType = listState.FormType;
            HiddenColumns = listState.HiddenColumns ?? new string[0];
            ListGridState = listState.ListGridState;
            ListType = listState.ListType;
            Location = listState.Location;
            Manufacturer = listState.Manufacturer;
            Name = listState.Name;
            Owner = listState.Owner;
            SearchCriteriaItems = listState.SearchCriteriaItems ?? new ListStateSearchCriteriaItem[0];
            // Returning this lets CreateNew return the result of Update directly.
            return this;
        }
    }
}
