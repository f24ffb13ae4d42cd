/*
 * One asset row of the red-to-green report, carrying its status, due information, last
 * certificate, form template and links as JSON-mapped values.
 */
using System;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;

using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.RedToGreen
{
    public class RedToGreenDetail : ValueObject
    {
        #region Public Properties

        [JsonProperty(PropertyName = "assetDetailsLink")]
        public string AssetDetailsLink { get; set; }

        [JsonProperty(PropertyName = "assetNumber")]
        public string AssetNumber { get; set; }

        [JsonProperty(PropertyName = "currentStatus")]
        public string CurrentStatus { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// The due date is held twice, as display text in DueDate and as a nullable DateTime in
        /// DueDateDateTime; nothing here keeps the two in step.
        /// </summary>
        [JsonProperty(PropertyName = "dueDate")]
        public string DueDate { get; set; }

        [JsonProperty(PropertyName = "dueDateDateTime")]
        public DateTime? DueDateDateTime { get; set; }

        /// <summary>
        /// DueStatus is nullable, so a row without a status serializes as null.
        /// </summary>
        [JsonProperty(PropertyName = "dueStatus")]
        public DueStatus? DueStatus { get; set; }

        [JsonProperty(PropertyName = "formTemplate")]
        public string FormTemplate { get; set; }

        [JsonProperty(PropertyName = "lastCert")]
        public string LastCert { get; set; }

        [JsonProperty(PropertyName = "modelNumber")]
        public string ModelNumber { get; set; }

        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty(PropertyName = "suggestedLink")]
        public string SuggestedLink { get; set; }

        [JsonProperty(PropertyName = "suggestedTask")]
        public string SuggestedTask { get; set; }

        /// <summary>
        /// Tags are held as a single string here, not as an array.
        /// </summary>
        [JsonProperty(PropertyName = "tags")]
        public string Tags { get; set; }

        #endregion Public Properties
    }
}
