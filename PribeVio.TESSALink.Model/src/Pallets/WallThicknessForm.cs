using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Pallets
{
    /// <summary>
    /// The wall thickness check of a pallet item with its ultrasonic readings (one per measuring
    /// point; null where none was taken). Status is null until the check is reached.
    /// </summary>
    public class WallThicknessForm : ValueObject
    {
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

        private FormStatus? _status;

        [JsonProperty("status")]
        public FormStatus? Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        private double?[] _utValues;

        [JsonProperty("utValues")]
        public double?[] UTValues
        {
            get { return _utValues; }
            set { SetProperty(ref _utValues, value); }
        }
    }
}
