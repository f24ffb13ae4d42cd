using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Schedules
{
    /// <summary>
    /// Represents an input message used for creating and updating schedule.
    /// </summary>
    public abstract class ScheduleMessage<T> : Message<T>, IScheduleMessage
        where T : Message<T>
    {
        /// <summary>
        /// Gets or sets the ID of the asset to this schedule belongs to.
        /// </summary>
        [JsonProperty("assetId")]
        public string AssetId { get; set; }

        /// <summary>
        /// Gets or sets the asset schedule information.
        /// </summary>
        [JsonProperty("assetSchedule")]
        public AssetSchedule AssetSchedule { get; set; }

        /// <summary>
        /// Gets or sets the asset's free-form description description.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets the name of the form associated with the schedule.
        /// </summary>
        [JsonProperty("formName")]
        public string FormName => AssetSchedule?.Template != null ? AssetSchedule.Template.Name : null;

        /// <summary>
        /// Gets or sets the type of the form associated to the schedule.
        /// </summary>
        [JsonProperty("formType")]
        public IdNameValueObject FormType { get; set; }

        ///<summary>  
        ///Gets or sets the calibration frequency
        /// </summary>  
        [JsonProperty("frequency")]
        public string Frequency { get; set; }

        /// <summary>
        /// Gets or sets the object containing the ID and Name of the location.
        /// </summary>
        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }

        /// <summary>
        /// Gets or sets the model number of the associated asset.
        /// </summary>
        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }

        ///<summary>  
        ///Gets or sets the asset number
        /// </summary>  
        [JsonProperty("number")]
        public string Number { get; set; }

        /// <summary>
        /// Gets or sets the object containing the ID and Name of the owner.
        /// </summary>
        [JsonProperty("owner")]
        public IdNameValueObject Owner { get; set; }

        /// <summary>
        /// Gets or sets the part number of the associated asset.
        /// </summary>
        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }

        /// <summary>
        /// Gets or sets the serial number of the associated asset.
        /// </summary>
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the display names of tags connected with this schedule.
        /// </summary>
        [JsonProperty("tagNames")]
        public string TagNames { get; set; }

        /// <summary>
        /// Gets or sets the collection of tags connected with this schedule.
        /// </summary>
        [JsonProperty("tags")]
        public IdNameValueObject[] Tags { get; set; }
    }
}
