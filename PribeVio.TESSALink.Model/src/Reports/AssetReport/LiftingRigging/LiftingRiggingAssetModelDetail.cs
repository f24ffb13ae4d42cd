/*
 * Describes one asset for a lifting and rigging asset report as a JSON-mapped value object. It
 * holds plain text fields, its attributes split across two arrays, and one nested form with its
 * sections. The nested types in the same namespace fill out the form and attribute parts.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.AssetReport.LiftingRigging
{
    public class LiftingRiggingAssetModelDetail : ValueObject
    {
        #region  Public Properties

        [JsonProperty(PropertyName = "assetNumber")]
        public string AssetNumber { get; set; }

        [JsonProperty(PropertyName = "category")]
        public string Category { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "division")]
        public string Division { get; set; }

        /// <summary>
        /// Attributes are split into EvenAttributes ("attributesEven") and OddAttributes
        /// ("attributesOdd"); this class does not do the split, so whoever fills it decides which
        /// entries go in each.
        /// </summary>
        [JsonProperty(PropertyName = "attributesEven")]
        public LiftingRiggingAttributeModelDetail[] EvenAttributes { get; set; }

        [JsonProperty(PropertyName = "formDetails")]
        public LiftingRiggingFormModelDetail FormDetail { get; set; }

        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        [JsonProperty(PropertyName = "attributesOdd")]
        public LiftingRiggingAttributeModelDetail[] OddAttributes { get; set; }

        [JsonProperty(PropertyName = "owner")]
        public string Owner { get; set; }

        [JsonProperty(PropertyName = "ownerAddress")]
        public string OwnerAddress { get; set; }

        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }

        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; set; }

        #endregion
    }
}
