/*
 * Serializable value object that holds the fields of an asset as recorded on a form. It is filled
 * either by the copying constructor from an asset projection, or empty through the parameterless
 * constructor and then its setters. Every setter goes through SetProperty, and every property has
 * an explicit camelCase JSON name.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Assets;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Forms
{
    /// <summary>
    /// The inspected asset as it was when the form was filled in: a copy of its identification,
    /// place, owner and tags, not a live reference, so later changes to the asset leave the form
    /// as it was recorded.
    /// </summary>
    public class FormAsset : ValueObject
    {
        private string _barcode;
        private string _description;
        private string _id;
        private IdNameValueObject _location;
        private string _number;
        private IdNameValueObject _owner;
        private IdNameValueObject _parentLocation;
        private string _serialNumber;
        private TenantIdNameValueObject[] _tags;

        /// <summary>
        /// Lets Newtonsoft.Json create an empty instance and fill it through the JsonProperty
        /// setters.
        /// </summary>
        public FormAsset()
        {
        }

        /// <summary>
        /// Copies the asset's current identification, place, owner and tags.
        /// </summary>
        public FormAsset(IAssetProjection asset)
        {
            // A null asset throws a TESSALinkException built with the parameter name, instead of a
            // NullReferenceException on the first read.
            if (asset == null)
            {
                throw new TESSALinkException(nameof(asset));
            }

            // Every property is assigned through its setter, and so through SetProperty.
            Id = asset.Id;
            Barcode = asset.Barcode;
            Description = asset.Description;
            Location = asset.Location;
            Number = asset.Number;
            Owner = asset.Owner;
            ParentLocation = asset.ParentLocation;
            SerialNumber = asset.SerialNumber;
            Tags = asset.Tags;
        }

        /// <summary>
        /// These JSON names fix the stored form. Renaming a C# property keeps stored forms readable
        /// only while its attribute keeps the old name.
        /// </summary>
        [JsonProperty("barcode")]
        public string Barcode
        {
            get { return _barcode; }
            set { SetProperty(ref _barcode, value); }
        }

        [JsonProperty("description")]
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        [JsonProperty("id")]
        [ReferencedDomainEntity(typeof(Asset))]
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        [JsonProperty("location")]
        public IdNameValueObject Location
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        [JsonProperty("number")]
        public string Number
        {
            get { return _number; }
            set { SetProperty(ref _number, value); }
        }

        [JsonProperty("owner")]
        public IdNameValueObject Owner
        {
            get { return _owner; }
            set { SetProperty(ref _owner, value); }
        }

        [JsonProperty("parentLocation")]
        public IdNameValueObject ParentLocation
        {
            get { return _parentLocation; }
            set { SetProperty(ref _parentLocation, value); }
        }

        [JsonProperty("serialNumber")]
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { SetProperty(ref _serialNumber, value); }
        }

        [JsonProperty("tags")]
        public TenantIdNameValueObject[] Tags
        {
            get { return _tags; }
            set { SetProperty(ref _tags, value); }
        }
    }
}
