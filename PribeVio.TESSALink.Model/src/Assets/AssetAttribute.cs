/*
 * Pairs one attribute definition with an asset's value for it and numeric limits, and keeps four
 * flags saying where the value sits against those limits. Each setter of the attribute, the value,
 * a limit or a threshold percentage reruns CalculateRanges, so the flags follow every such change;
 * the unit and the default values do not trigger it. The four helpers share the same preconditions
 * (attribute set, Number type, value parseable as double, the needed limits present) and return
 * false otherwise, so removing a limit clears its flag instead of leaving a stale one.
 */
namespace PribeVio.TESSALink.Model.Assets
{
    using Attributes;
    using Ignite;
    using Ignite.Measurements;
    using Newtonsoft.Json;
    using System.ComponentModel.DataAnnotations;

    public class AssetAttribute : ValueObject
    {
        /// <summary>
        /// Not serialized; only its Id goes into JSON, through the Id property.
        /// </summary>
        private IAttribute _attribute;
        private string[] _defaultValues;
        private string _id;
        private bool _isOutOfMaxRange;
        private bool _isOutOfMaxThresholdRange;
        private bool _isOutOfMinRange;
        private bool _isOutOfMinThresholdRange;
        private double? _maxThresholdValue;
        private double? _maxValue;
        private double? _minThresholdValue;
        private double? _minValue;
        private MeasurementUnit? _unitOfMeasurement;
        private object _value;

        public AssetAttribute()
        {
            // Id starts empty rather than null until an attribute is assigned.
            Id = string.Empty;
        }

        [JsonIgnore]
        public IAttribute Attribute
        {
            get => _attribute;
            set
            {
                // Clears the value when switching to an attribute of another data type. It runs
                // before the new attribute is stored, so the recalculation it triggers still sees
                // the old one. The first assignment, from null, keeps whatever Value already
                // holds.
                if (Attribute != null && Attribute.DataType != value?.DataType)
                {
                    Value = null;
                }

                SetProperty(ref _attribute, value);

                // Keeps Id in step with the attribute, becoming null when the attribute is
                // cleared.
                Id = value?.Id;

                CalculateRanges();
            }
        }

        [JsonProperty("defaultValues")]
        public string[] DefaultValues
        {
            get => _defaultValues;
            set => SetProperty(ref _defaultValues, value);
        }

        [Required]
        [Display(Name = "Attribute")]
        [JsonProperty("id")]
        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        /// <summary>
        /// The four flags are derived by CalculateRanges and never serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsOutOfMaxRange
        {
            get => _isOutOfMaxRange;
            set => SetProperty(ref _isOutOfMaxRange, value);
        }

        [JsonIgnore]
        public bool IsOutOfMaxThresholdRange
        {
            get => _isOutOfMaxThresholdRange;
            set => SetProperty(ref _isOutOfMaxThresholdRange, value);
        }

        [JsonIgnore]
        public bool IsOutOfMinRange
        {
            get => _isOutOfMinRange;
            set => SetProperty(ref _isOutOfMinRange, value);
        }

        [JsonIgnore]
        public bool IsOutOfMinThresholdRange
        {
            get => _isOutOfMinThresholdRange;
            set => SetProperty(ref _isOutOfMinThresholdRange, value);
        }

        /// <summary>
        /// Percentage of MaxValue that sets the width of the warning band just below it.
        /// </summary>
        [JsonProperty("maxThresholdValue")]
        public double? MaxThresholdValue
        {
            get => _maxThresholdValue;
            set
            {
                SetProperty(ref _maxThresholdValue, value);

                CalculateRanges();
            }
        }

        [JsonProperty("maxValue")]
        public double? MaxValue
        {
            get => _maxValue;
            set
            {
                SetProperty(ref _maxValue, value);

                CalculateRanges();
            }
        }

        /// <summary>
        /// Percentage of MinValue that sets the width of the warning band just above it.
        /// </summary>
        [JsonProperty("minThresholdValue")]
        public double? MinThresholdValue
        {
            get => _minThresholdValue;
            set
            {
                SetProperty(ref _minThresholdValue, value);

                CalculateRanges();
            }
        }

        [JsonProperty("minValue")]
        public double? MinValue
        {
            get => _minValue;
            set
            {
                SetProperty(ref _minValue, value);

                CalculateRanges();
            }
        }

        [JsonProperty("unitOfMeasurement")]
        public MeasurementUnit? UnitOfMeasurement
        {
            get => _unitOfMeasurement;
            set => SetProperty(ref _unitOfMeasurement, value);
        }

        [JsonProperty("value")]
        public object Value
        {
            get => _value;
            set
            {
                SetProperty(ref _value, value);

                CalculateRanges();
            }
        }

        /// <summary>
        /// Value is read through ToString and double.TryParse, so it may be stored as a number or a
        /// string; parsing uses the current culture.
        /// </summary>
        public bool CalculateMaxThresholdRange()
        {
            if (Attribute != null && Attribute.DataType == AttributeDataType.Number && Value != null &&
                MaxValue != null &&
                MaxThresholdValue != null &&
                double.TryParse(Value.ToString(), out double result))
            {
                // Lower edge of the band. For MaxValue 100 and threshold 10 it is 90, so 95 gives
                // true and 101 gives false.
                var minRange = MaxValue!.Value - (MaxValue!.Value * MaxThresholdValue!.Value / 100);

                return result <= MaxValue && result >= minRange;
            }

            return false;
        }

        public override string ToString()
        {
            return Attribute == null ? string.Empty : $"{Attribute.Name} ({Attribute.DataType})";
        }

        private bool CalculateMaxRange()
        {
            if (Attribute != null && Attribute.DataType == AttributeDataType.Number && Value != null &&
                MaxValue != null && double.TryParse(Value.ToString(), out double result))
            {
                // Strictly greater, so a value equal to MaxValue only sets the threshold flag.
                return result > MaxValue;
            }

            return false;
        }

        private bool CalculateMinRange()
        {
            if (Attribute != null && Attribute.DataType == AttributeDataType.Number && Value != null &&
                MinValue != null && double.TryParse(Value.ToString(), out double result))
            {
                return result < MinValue;
            }

            return false;
        }

        private bool CalculateMinThresholdRange()
        {
            if (Attribute != null && Attribute.DataType == AttributeDataType.Number && Value != null &&
                MinValue != null &&
                MinThresholdValue != null &&
                double.TryParse(Value.ToString(), out double result))
            {
                // Upper edge of the band. For MinValue 20 and threshold 10 it is 22, so 21 gives
                // true and 19 gives false, with IsOutOfMinRange set instead.
                var maxRange = MinValue!.Value + (MinValue!.Value * MinThresholdValue!.Value / 100);

                return result >= MinValue && result <= maxRange;
            }

            return false;
        }

        /// <summary>
        /// Each helper reads only the inputs and none of the flags, so the four assignments do not
        /// depend on their order.
        /// </summary>
        public void CalculateRanges()
        {
            IsOutOfMinThresholdRange = CalculateMinThresholdRange();

            IsOutOfMinRange = CalculateMinRange();

            IsOutOfMaxThresholdRange = CalculateMaxThresholdRange();

            IsOutOfMaxRange = CalculateMaxRange();
        }
    }
}
