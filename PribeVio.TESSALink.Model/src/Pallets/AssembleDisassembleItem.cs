using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Pallets
{
    /// <summary>
    /// A part used in an assemble/disassemble step (kit, seal or retaining ring): which one and how
    /// many.
    /// </summary>
    public class AssembleDisassembleItem : ValueObject
    {
        private int? _quantity;
        private string _value;

        [JsonProperty("quantity")]
        public int? Quantity
        {
            get { return _quantity; }
            set { SetProperty(ref _quantity, value); }
        }

        [JsonProperty("value")]
        public string Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }
    }
}
