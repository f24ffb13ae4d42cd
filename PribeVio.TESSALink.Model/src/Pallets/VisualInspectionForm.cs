using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Pallets
{
    /// <summary>
    /// The visual inspection of a pallet item, the first check of the frac log chain. Status is
    /// In Progress until the inspector passes or fails it.
    /// </summary>
    public class VisualInspectionForm : ValueObject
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

        private FormStatus _status;

        [JsonProperty("status")]
        public FormStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }
    }
}
