/*
 * Flattens a domain asset into a JSON-ready shape. The constructor copies the scalar fields and
 * keeps only the names of the location and owner. It converts the attribute list through
 * AssetAttributesConversion.
 */
using Newtonsoft.Json;
using System.Linq;

namespace PribeVio.TESSALink.ViewModels.Shared.TestBenchModels
{
    public class Asset
    {
        public Asset(Model.Assets.Asset asset)
        {
            AssetAttributes = AssetAttributesConversion(asset.Attributes);
            ChipIds = asset.ChipId;
            Description = asset.Description;
            LocationName = asset.Location.Name;
            OwnerName = asset.Owner.Name;
            SerialNumber = asset.SerialNumber;
            Id = asset.Id;
            Number = asset.Number;
        }

        [JsonProperty("assetAttributes")]
        public AssetAttribute[] AssetAttributes { get; set; }
        [JsonProperty("chipIds")]
        public string[] ChipIds { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("locationName")]
        public string LocationName { get; set; }
        [JsonProperty("number")]
        public string Number { get; set; }
        [JsonProperty("ownerName")]
        public string OwnerName { get; set; }
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// A null input yields an empty array rather than null, so AssetAttributes is never null
        /// after construction.
        /// </summary>
        private AssetAttribute[] AssetAttributesConversion(Model.Assets.AssetAttribute[] assetAttributes)
        {
            if (assetAttributes == null) {
                return new AssetAttribute[] { };
            }

            // Entries whose Attribute is null are dropped, so the result can be shorter than the
            // input. Value becomes its string form and stays null when the source value is null.
            // For example, three inputs with one lacking an Attribute give two outputs.
            return assetAttributes.Where(n => n.Attribute != null).Select(assetAttribute => new AssetAttribute()
                {
                    DefaultValues = assetAttribute.DefaultValues,
                    Id = assetAttribute.Id,
                    Name = assetAttribute?.Attribute?.Name,
                    UnitOfMeasurement = assetAttribute.UnitOfMeasurement,
                    Value = assetAttribute.Value?.ToString(),
                })
                .ToArray();
        }
    }
}
