using Newtonsoft.Json;

namespace PribeVio.Ignite.Intervals
{
    /// <summary>
    /// The Interval class derives from ValueObject and holds the properties:
    /// type and unit.
    /// </summary>
    public class Interval : ValueObject
    {
        private IntervalType? _type; 
        private int? _unit;

        [JsonProperty("type")]
        public IntervalType? Type
        {
            get => _type; 
            set => SetProperty(ref _type, value);
        }

        [JsonProperty("unit")]
        public int? Unit
        {
            get => _unit; 
            set => SetProperty(ref _unit, value);
        }

        public override string ToString()
        {
            // Returns null unless both are set. With Unit 3 and a type X, the result is "3 X(s)".
            return (Type.HasValue && Unit.HasValue) ? $"{Unit.Value} {Type.Value}(s)" : null;
        }
    }
}
