/*
 * Stores a barcode, chip id, number and GPS coordinate as a domain entity, none of them marked
 * Required. Both CreateNew factories run the same chain of fluent setters. Each setter assigns one
 * property through SetProperty and returns the same instance.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.UnknownAssets
{
    public class UnknownAsset : DomainEntity, IUnknownAsset
    {
        private string _barcode;
        private string _chipId;
        private GpsCoordinate _coordinates;
        private string _number;

        /// <summary>
        /// Public, unlike the internal constructors of Theme and UserPreferences.
        /// </summary>
        public UnknownAsset() { }

        [JsonProperty("barcode")]
        public string Barcode
        {
            get { return _barcode; }
            set { SetProperty(ref _barcode, value); }
        }
        [JsonProperty("chipId")]
        public string ChipId
        {
            get { return _chipId; }
            set { SetProperty(ref _chipId, value); }
        }
        [JsonProperty("coordinates")]
        public GpsCoordinate Coordinates
        {
            get { return _coordinates; }
            set { SetProperty(ref _coordinates, value); }
        }
        [JsonProperty("number")]
        public string Number
        {
            get { return _number; }
            set { SetProperty(ref _number, value); }
        }

        /// <summary>
        /// Values are stored as given, with no checks, so null or empty strings are kept.
        /// </summary>
        public static UnknownAsset CreateNew(string barcode, string chipId, string number, GpsCoordinate coordinates)
        {
            return new UnknownAsset()
                .SetBarcode(barcode)
                .SetChipId(chipId)
                .SetCoordinates(coordinates)
                .SetNumber(number);
        }

        /// <summary>
        /// Copies only these four values from the source into a new instance. A null argument
        /// throws NullReferenceException at the first property read.
        /// </summary>
        public static UnknownAsset CreateNew(IUnknownAsset unknownAsset)
        {
            return new UnknownAsset()
                .SetBarcode(unknownAsset.Barcode)
                .SetChipId(unknownAsset.ChipId)
                .SetCoordinates(unknownAsset.Coordinates)
                .SetNumber(unknownAsset.Number);
        }

        public UnknownAsset SetBarcode(string barcode)
        {
            Barcode = barcode;
            return this;
        }

        public UnknownAsset SetChipId(string chipId)
        {
            ChipId = chipId;
            return this;
        }

        public UnknownAsset SetCoordinates(GpsCoordinate coordinates)
        {
            Coordinates = coordinates;
            return this;
        }

        public UnknownAsset SetNumber(string number)
        {
            Number = number;
            return this;
        }
    }
}
