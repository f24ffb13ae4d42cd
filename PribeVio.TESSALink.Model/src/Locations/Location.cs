using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Locations
{
    /// <summary>
    /// A place where assets are kept (a yard, a rig, a warehouse shelf). Locations nest: a
    /// location names its parent by id, and the parent's display value is resolved when read.
    /// </summary>
    [SynchronizationMetadata]
    public class Location : DomainEntity, ILocation, IAggregateRoot
    {
        private double? _latitude;
        private double? _longitude;
        private string _name;
        private string _notes;
        private int? _order;
        private IdNameValueObject _parentLocation;
        private string _parentLocationId;
        private string _tenantId;

        /// <summary>
        /// Protected so that imports can derive from it; other callers use CreateNew.
        /// </summary>
        protected Location() : base()
        {
        }

        [Range(-90d, 90d)]
        [JsonProperty("latitude")]
        public double? Latitude
        {
            get { return _latitude; }
            set { SetProperty(ref _latitude, value); }
        }

        [Range(-180d, 180d)]
        [JsonProperty("longitude")]
        public double? Longitude
        {
            get { return _longitude; }
            set { SetProperty(ref _longitude, value); }
        }

        [Required]
        [StringLength(100)]
        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        [JsonProperty("notes")]
        public string Notes
        {
            get { return _notes; }
            set { SetProperty(ref _notes, value); }
        }

        /// <summary>
        /// Sort position among the locations of the same parent; null when never ordered.
        /// </summary>
        [JsonProperty("order")]
        public int? Order
        {
            get { return _order; }
            set { SetProperty(ref _order, value); }
        }

        /// <summary>
        /// Display value of the parent, resolved at read time; only ParentLocationId is stored.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject ParentLocation
        {
            get { return _parentLocation; }
            set { SetProperty(ref _parentLocation, value); }
        }

        [JsonProperty("parentLocationId")]
        [ReferencedDomainEntity(typeof(Location))]
        public string ParentLocationId
        {
            get { return _parentLocationId; }
            set { SetProperty(ref _parentLocationId, value); }
        }

        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public new string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        /// <summary>
        /// Creates a location with a name, under an optional parent.
        /// </summary>
        public static Location CreateNew(string tenantId, string name, string parentLocationId = null)
        {
            return new Location()
                .SetTenantId(tenantId)
                .SetName(name)
                .SetParentLocationId(parentLocationId);
        }

        /// <summary>
        /// Copies another location into the given tenant. The id is not copied: the repository
        /// gives one when the location is added.
        /// </summary>
        public static Location CreateNew(string tenantId, ILocation location)
        {
            if (location == null)
            {
                throw new TESSALinkException(nameof(location));
            }

            return CreateNew(tenantId, location.Name, location.ParentLocationId)
                .SetNotes(location.Notes)
                .SetCoordinates(location.Latitude, location.Longitude)
                .SetOrder(location.Order);
        }

        public Location SetCoordinates(double? latitude, double? longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            return this;
        }

        public Location SetName(string name)
        {
            Name = name;
            return this;
        }

        public Location SetNotes(string notes)
        {
            Notes = notes;
            return this;
        }

        public Location SetOrder(int? order)
        {
            Order = order;
            return this;
        }

        /// <summary>
        /// Sets both the parent id and its display value; null clears both.
        /// </summary>
        public Location SetParentLocation(ILocation parentLocation)
        {
            if (parentLocation == null)
            {
                ParentLocationId = null;
                ParentLocation = null;
            }
            else
            {
                ParentLocationId = parentLocation.Id;
                ParentLocation = IdNameValueObject.CreateNew(parentLocation.Id, parentLocation.Name);
            }

            return this;
        }

        /// <summary>
        /// Changes only the parent id; a display value of another parent is cleared so the two
        /// never disagree.
        /// </summary>
        public Location SetParentLocationId(string parentLocationId)
        {
            ParentLocationId = parentLocationId;

            if (ParentLocation != null && ParentLocation.Id != parentLocationId)
            {
                ParentLocation = null;
            }

            return this;
        }

        public Location SetTenantId(string tenantId)
        {
            TenantId = tenantId;
            return this;
        }

        /// <summary>
        /// Takes name, notes, coordinates, order and parent from the given location. The tenant
        /// is the one the caller works in; the id is kept.
        /// </summary>
        public Location Update(string tenantId, ILocation location)
        {
            if (location == null)
            {
                throw new TESSALinkException(nameof(location));
            }

            return SetTenantId(tenantId)
                .SetName(location.Name)
                .SetNotes(location.Notes)
                .SetCoordinates(location.Latitude, location.Longitude)
                .SetOrder(location.Order)
                .SetParentLocationId(location.ParentLocationId);
        }
    }
}
