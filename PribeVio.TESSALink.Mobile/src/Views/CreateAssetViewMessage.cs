using PribeVio.TESSALink.Model.Jobs;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// Represents a message to activate the <see cref="CreateAssetView"/>.
    /// </summary>
    public class CreateAssetViewMessage
    {
        /// <summary>
        /// Constructs a new instance of the <see cref="CreateAssetViewMessage"/> class.
        /// </summary>
        /// <param name="job">The job for this asset</param>
        /// <param name="chipIds">The list of <see cref="Chip"/> to register</param>
        public CreateAssetViewMessage(MyJob job, MyJobTask task, string assetNumber = null, string barcode = null, string[] chipIds = null)
        {
           
            // Every optional value stays null when not supplied, so the receiving screen must
            // treat null as not scanned or not entered.
            AssetNumber = assetNumber;
            Barcode = barcode;
            // The array is stored as given, not copied, so later changes by the caller show
            // through this message.
            ChipIds = chipIds;
            Job = job;
            Task = task;
        }

        /// <summary>
        /// Gets or sets the asset number, whether is it scanned or entered manually
        /// </summary>
        public string AssetNumber { get; set; }
        /// <summary>
        /// Gets or sets the barcode, whether is it scanned or entered manually
        /// </summary>
        public string Barcode { get; set; }
        /// <summary>
        /// Gets or sets the tag ids, whether is it scanned or entered manually
        /// </summary>
        public string[] ChipIds { get; set; }

        /// <summary>
        /// The job the new asset is created under, passed in by the sender.
        /// </summary>
        public MyJob Job { get; set; }


        /// <summary>
        /// The job task the asset is registered within.
        /// </summary>
        public MyJobTask Task { get; set; }
    }
}
