using PribeVio.Ignite;
using PribeVio.Ignite.Measurements;
using PribeVio.TESSALink.Model.Attributes;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.AssetTemplates
{
    /// <summary>
    /// An attribute an asset template gives to the assets made from it, with its default value,
    /// unit, choices and limits. Copied into an AssetAttribute when the template is applied.
    /// </summary>
    public class AssetTemplateAttribute : ValueObject
    {
        private IAttribute _attribute;
        private string[] _defaultValues;
        private string _id;
        private double? _maxThresholdValue;
        private double? _maxValue;
        private double? _minThresholdValue;
        private double? _minValue;
        private MeasurementUnit? _unitOfMeasurement;
        private object _value;

        /// <summary>
        /// The attribute definition, resolved at read time; the Id follows it.
        /// </summary>
        [JsonIgnore]
        public IAttribute Attribute
        {
            get { return _attribute; }
            set
            {
                SetProperty(ref _attribute, value);
                Id = value?.Id;
            }
        }

        /// <summary>
        /// Choices of a select attribute.
        /// </summary>
        [JsonProperty("defaultValues")]
        public string[] DefaultValues
        {
            get { return _defaultValues; }
            set { SetProperty(ref _defaultValues, value); }
        }

        /// <summary>
        /// The id of the attribute definition.
        /// </summary>
        [JsonProperty("id")]
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        [JsonProperty("maxThresholdValue")]
        public double? MaxThresholdValue
        {
            get { return _maxThresholdValue; }
            set { SetProperty(ref _maxThresholdValue, value); }
        }

        [JsonProperty("maxValue")]
        public double? MaxValue
        {
            get { return _maxValue; }
            set { SetProperty(ref _maxValue, value); }
        }

        [JsonProperty("minThresholdValue")]
        public double? MinThresholdValue
        {
            get { return _minThresholdValue; }
            set { SetProperty(ref _minThresholdValue, value); }
        }

        [JsonProperty("minValue")]
        public double? MinValue
        {
            get { return _minValue; }
            set { SetProperty(ref _minValue, value); }
        }

        [JsonProperty("unitOfMeasurement")]
        public MeasurementUnit? UnitOfMeasurement
        {
            get { return _unitOfMeasurement; }
            set { SetProperty(ref _unitOfMeasurement, value); }
        }

        [JsonProperty("value")]
        public object Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }
    }
}
