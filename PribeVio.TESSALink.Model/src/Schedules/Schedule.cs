using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using Newtonsoft.Json;
using System.Linq;

namespace PribeVio.TESSALink.Model.Schedules
{
    /// <summary>
    /// One schedule of an asset together with the asset's identification, place, owner and tags,
    /// as listed in the schedule list. It is built from the asset and not stored on its own; its
    /// id is the schedule's id and its tenant the asset's.
    /// </summary>
    public class Schedule : DomainEntity, ISchedule, IAggregateRoot
    {
        private string _assetId;
        private AssetSchedule _assetSchedule;
        private string _description;
        private IdNameValueObject _formType;
        private IdNameValueObject _location;
        private string _modelNumber;
        private string _number;
        private IdNameValueObject _owner;
        private string _partNumber;
        private string _serialNumber;
        private IdNameValueObject[] _tags;

        internal Schedule() : base()
        {
            Tags = new IdNameValueObject[0];
        }

        [JsonProperty("assetId")]
        public string AssetId
        {
            get { return _assetId; }
            set { SetProperty(ref _assetId, value); }
        }

        [JsonProperty("assetSchedule")]
        public AssetSchedule AssetSchedule
        {
            get { return _assetSchedule; }
            set { SetProperty(ref _assetSchedule, value); }
        }

        [JsonProperty("description")]
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        /// <summary>
        /// The name of the template the schedule runs, when resolved.
        /// </summary>
        [JsonProperty("formName")]
        public string FormName
        {
            get { return AssetSchedule?.Template?.Name; }
        }

        [JsonProperty("formType")]
        public IdNameValueObject FormType
        {
            get { return _formType; }
            set { SetProperty(ref _formType, value); }
        }

        /// <summary>
        /// The schedule's frequency as text, e.g. "3 Month(s)"; null when incomplete.
        /// </summary>
        [JsonProperty("frequency")]
        public string Frequency
        {
            get { return AssetSchedule?.Frequency?.ToString(); }
        }

        [JsonProperty("location")]
        public IdNameValueObject Location
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        [JsonProperty("modelNumber")]
        public string ModelNumber
        {
            get { return _modelNumber; }
            set { SetProperty(ref _modelNumber, value); }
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

        [JsonProperty("partNumber")]
        public string PartNumber
        {
            get { return _partNumber; }
            set { SetProperty(ref _partNumber, value); }
        }

        [JsonProperty("serialNumber")]
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { SetProperty(ref _serialNumber, value); }
        }

        /// <summary>
        /// The tag names joined with ", "; empty when there are no tags.
        /// </summary>
        [JsonProperty("tagNames")]
        public string TagNames
        {
            get { return Tags == null || !Tags.Any() ? string.Empty : string.Join(", ", Tags.Select(n => n.Name)); }
        }

        [JsonProperty("tags")]
        public IdNameValueObject[] Tags
        {
            get { return _tags; }
            set { SetProperty(ref _tags, value); }
        }

        /// <summary>
        /// One schedule entry for each of the given schedules of the asset.
        /// </summary>
        public static Schedule[] CreateNew(IAsset asset, AssetSchedule[] schedules)
        {
            if (asset == null)
            {
                throw new TESSALinkException(nameof(asset));
            }

            return (schedules ?? new AssetSchedule[0]).Where(n => n != null).Select(n => CreateNew(asset, n)).ToArray();
        }

        /// <summary>
        /// The schedule of the asset, with the asset's details.
        /// </summary>
        public static Schedule CreateNew(IAsset asset, AssetSchedule schedule)
        {
            var newSchedule = new Schedule()
            {
                Id = schedule.Id,
                AssetId = asset.Id,
                AssetSchedule = schedule,
                Description = asset.Description,
                Location = asset.Location,
                ModelNumber = asset.ModelNumber,
                Number = asset.Number,
                Owner = asset.Owner,
                PartNumber = asset.PartNumber,
                SerialNumber = asset.SerialNumber,
                Tags = asset.Tags
            };
            newSchedule.SetTenant(asset.TenantId);
            return newSchedule;
        }

        public Schedule SetFormType(IdNameValueObject formType)
        {
            FormType = formType;
            return this;
        }
    }
}
