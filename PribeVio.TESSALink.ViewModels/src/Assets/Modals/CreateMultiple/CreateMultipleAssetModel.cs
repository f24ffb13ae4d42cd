using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals.CreateMultiple
{
    /// <summary>
    ///     CreateMultiple AssetModel.
    /// </summary>
    public class CreateMultipleAssetModel : ValidatableBindableObject
    {
        /// <summary>
        /// Each instance is one row of the multiple-create list and supplies the per-asset fields
        /// copied onto a clone of the template asset.
        /// </summary>
        private string _barcode;

        private string[] _chipId;

        private string _number;

        private string _serialNumber;

        /// <summary>
        ///     Gets or sets the barcode.
        /// </summary>
        public string Barcode
        {
            get => _barcode;
            set => SetProperty(ref _barcode, value);
        }

        /// <summary>
        ///     Gets or sets the chipId (rfid tag).
        /// </summary>
        public string[] ChipId
        {
            // Tags are kept as an array and replaced whole on every change, so the setter raises a
            // change notification each time a tag is added or removed.
            get => _chipId;
            set => SetProperty(ref _chipId, value);
        }

        /// <summary>
        ///     Gets or sets the asset number.
        /// </summary>
        [Required]
        [Display(Name = "Asset Number")]
        public string Number
        {
            get => _number;
            set => SetProperty(ref _number, value);
        }

        /// <summary>
        ///     Gets or sets the serial number.
        /// </summary>
        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }
    }
}
