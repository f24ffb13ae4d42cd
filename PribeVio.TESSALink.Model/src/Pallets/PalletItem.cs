using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Manufacturers;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Pallets
{
    /// <summary>
    /// One piece of iron on a pallet, identified by its serial number, with the results of the
    /// frac log checks done on it. When the pallet is signed, the item's asset is found by serial
    /// number (or created) and the checks are written into the asset's workflow forms.
    /// </summary>
    public class PalletItem : ValueObject
    {
        private AssembleDisassembleForm _assembleDisassembleForm;
        private string _assetId;
        private string _description;
        private int? _level;
        private MagneticParticleForm _magneticParticleForm;
        private string _manufacturerId;
        private string _serialNumber;
        private VisualInspectionForm _visualInspectionForm;
        private WallThicknessForm _wallThicknessForm;

        /// <summary>
        /// Every item starts with its visual inspection in progress; the later checks are added as
        /// the item's level calls for them.
        /// </summary>
        public PalletItem()
        {
            VisualInspectionForm = new VisualInspectionForm() { Status = FormStatus.InProgress };
        }

        /// <summary>
        /// Raised when the serial number or the manufacturer changes, with whether both are now
        /// filled in (they are needed to find or create the item's asset).
        /// </summary>
        public event Action<bool> AfterUpdateRequiredFields;

        [JsonProperty("assembleDisassembleForm")]
        public AssembleDisassembleForm AssembleDisassembleForm
        {
            get { return _assembleDisassembleForm; }
            set { SetProperty(ref _assembleDisassembleForm, value); }
        }

        [JsonProperty("assetId")]
        [ReferencedDomainEntity(typeof(Asset))]
        public string AssetId
        {
            get { return _assetId; }
            set { SetProperty(ref _assetId, value); }
        }

        [JsonProperty("description")]
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        /// <summary>
        /// The service level (1 to 3); when null the pallet's or work order's level applies.
        /// </summary>
        [JsonProperty("level")]
        public int? Level
        {
            get { return _level; }
            set { SetProperty(ref _level, value); }
        }

        [JsonProperty("magneticParticleForm")]
        public MagneticParticleForm MagneticParticleForm
        {
            get { return _magneticParticleForm; }
            set { SetProperty(ref _magneticParticleForm, value); }
        }

        [JsonProperty("manufacturerId")]
        [ReferencedDomainEntity(typeof(Manufacturer))]
        public string ManufacturerId
        {
            get { return _manufacturerId; }
            set
            {
                SetProperty(ref _manufacturerId, value);
                RaiseAfterUpdateRequiredFields();
            }
        }

        [JsonProperty("serialNumber")]
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                SetProperty(ref _serialNumber, value);
                RaiseAfterUpdateRequiredFields();
            }
        }

        [JsonProperty("visualInspectionForm")]
        public VisualInspectionForm VisualInspectionForm
        {
            get { return _visualInspectionForm; }
            set { SetProperty(ref _visualInspectionForm, value); }
        }

        [JsonProperty("wallThicknessForm")]
        public WallThicknessForm WallThicknessForm
        {
            get { return _wallThicknessForm; }
            set { SetProperty(ref _wallThicknessForm, value); }
        }

        /// <summary>
        /// True when the serial number and the manufacturer are filled in.
        /// </summary>
        [JsonIgnore]
        public bool IsRequiredFieldsFilled
        {
            get { return !string.IsNullOrWhiteSpace(SerialNumber) && !string.IsNullOrEmpty(ManufacturerId); }
        }

        private void RaiseAfterUpdateRequiredFields()
        {
            AfterUpdateRequiredFields?.Invoke(IsRequiredFieldsFilled);
        }
    }
}
