/*
 * Groups the three assemble/disassemble items with a comment, one picture and a nullable status
 * into a value object whose properties all go through SetProperty.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Pallets
{
    /// <summary>
    /// The assemble/disassemble step of a pallet item: the kits, seals and retaining rings used.
    /// Status is null until the step is reached.
    /// </summary>
    public class AssembleDisassembleForm : ValueObject
    {
        /// <summary>
        /// Kits, Rings and Seals share the AssembleDisassembleItem type, so each of the three
        /// carries data of the same shape.
        /// </summary>
        private AssembleDisassembleItem _kits;

        [JsonProperty("kits")]
        public AssembleDisassembleItem Kits
        {
            get { return _kits; }
            set { SetProperty(ref _kits, value); }
        }

        private AssembleDisassembleItem _rings;

        [JsonProperty("rings")]
        public AssembleDisassembleItem Rings
        {
            get { return _rings; }
            set { SetProperty(ref _rings, value); }
        }

        private AssembleDisassembleItem _seals;

        [JsonProperty("seals")]
        public AssembleDisassembleItem Seals
        {
            get { return _seals; }
            set { SetProperty(ref _seals, value); }
        }

        private string _comments;

        [JsonProperty("comments")]
        public string Comments
        {
            get { return _comments; }
            set { SetProperty(ref _comments, value); }
        }

        private Attachment _picture;

        [JsonProperty("picture")]
        public Attachment Picture
        {
            get { return _picture; }
            set { SetProperty(ref _picture, value); }
        }

        /// <summary>
        /// Nullable, so a stored null stays distinct from every FormStatus value.
        /// </summary>
        private FormStatus? _status;

        [JsonProperty("status")]
        public FormStatus? Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }
    }
}
