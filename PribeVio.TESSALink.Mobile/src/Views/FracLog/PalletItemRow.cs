/*
 * Wraps one PalletItem as a list row and tracks its inspection workflow across four forms: visual
 * inspection, wall thickness, assemble/disassemble and magnetic particle. Each Show*Form flag
 * opens a form only once the previous form in that chain has status Pass. On a Pass,
 * SetWallThickness and SetAssembleDisassemble also move the next existing form to InProgress. The
 * last three forms go from filling to Set*Values (values stored, submitting on) to Set* (result
 * stored, submitting off); visual inspection skips the submitting step. Derived properties are
 * refreshed by explicit OnPropertyChanged calls, and IsShowingFormSummary is true only while all
 * seven filling and submitting flags are false.
 */
using System;
using System.Linq;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Pallets;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    public class PalletItemRow : DomainObject
    {
        #region Fields
        /// <summary>
        /// Mirrors the value reported by the item's AfterUpdateRequiredFields event; the row never
        /// computes it itself.
        /// </summary>
        private bool _isRequiredFieldsFilled;
        /// <summary>
        /// Each filling flag is true while its form is being edited; every setter also raises
        /// IsShowingFormSummary, because that computed property reads these flags and has no
        /// notification of its own.
        /// </summary>
        private bool _isFillingAssembleDisassemble;
        private bool _isFillingMagneticParticle;
        private bool _isFillingVisualInspection;
        private bool _isFillingWallThickness;
        /// <summary>
        /// Submitting flags are turned on by the Set*Values methods and off by the matching Set*
        /// methods; visual inspection has no such flag.
        /// </summary>
        private bool _isSubmitingAssemblyDisassembly;
        private bool _isSubmitingMagneticParticle;
        private bool _isSubmitingWallThickness;
        private PalletItem _item;
        #endregion

        /// <summary>
        /// The handler is attached to the item passed here, before Item is assigned; assigning a
        /// different Item later leaves this subscription on the original item and adds none to the
        /// new one.
        /// </summary>
        public PalletItemRow(PalletItem item)
        {
            item.AfterUpdateRequiredFields += (bool isRequiredFieldsFilled) =>
            {
                IsRequiredFieldsFilled = isRequiredFieldsFilled;
            };
            Item = item;
        }

        #region Properties
        public bool IsFillingAssembleDisassemble
        {
            get => _isFillingAssembleDisassemble;
            set
            {
                SetProperty(ref _isFillingAssembleDisassemble, value);
                OnPropertyChanged(nameof(IsShowingFormSummary));
            }
        }
        public bool IsFillingMagneticParticle
        {
            get => _isFillingMagneticParticle;
            set
            {
                SetProperty(ref _isFillingMagneticParticle, value);
                OnPropertyChanged(nameof(IsShowingFormSummary));
            }
        }
        public bool IsFillingVisualInspection
        {
            get => _isFillingVisualInspection;
            set
            {
                SetProperty(ref _isFillingVisualInspection, value);
                OnPropertyChanged(nameof(IsShowingFormSummary));
            }
        }
        public bool IsFillingWallThickness
        {
            get => _isFillingWallThickness;
            set
            {
                SetProperty(ref _isFillingWallThickness, value);
                OnPropertyChanged(nameof(IsShowingFormSummary));
            }
        }
        public bool IsRequiredFieldsFilled
        {
            get => _isRequiredFieldsFilled;
            set => SetProperty(ref _isRequiredFieldsFilled, value);
        }
        /// <summary>
        /// Example: with only IsSubmitingWallThickness true this is false; after ShowFormSummary
        /// clears all seven flags it is true.
        /// </summary>
        public bool IsShowingFormSummary => !IsFillingAssembleDisassemble &&
                                            !IsFillingVisualInspection &&
                                            !IsFillingWallThickness &&
                                            !IsFillingMagneticParticle &&
                                            !IsSubmitingWallThickness &&
                                            !IsSubmitingAssemblyDisassembly &&
                                            !IsSubmitingMagneticParticle;
        public bool IsSubmitingAssemblyDisassembly
        {
            get => _isSubmitingAssemblyDisassembly;
            set
            {
                SetProperty(ref _isSubmitingAssemblyDisassembly, value);
                OnPropertyChanged(nameof(IsShowingFormSummary));
            }
        }
        public bool IsSubmitingMagneticParticle
        {
            get => _isSubmitingMagneticParticle;
            set
            {
                SetProperty(ref _isSubmitingMagneticParticle, value);
                OnPropertyChanged(nameof(IsShowingFormSummary));
            }
        }
        public bool IsSubmitingWallThickness
        {
            get => _isSubmitingWallThickness;
            set
            {
                SetProperty(ref _isSubmitingWallThickness, value);
                OnPropertyChanged(nameof(IsShowingFormSummary));
            }
        }
        /// <summary>
        /// True once a wall-thickness form exists and has a status other than InProgress, so both
        /// Pass and Fail count; a null status counts as not completed.
        /// </summary>
        public bool IsWallThicknessCompleted
        {
            get
            {
                return Item.WallThicknessForm != null && Item.WallThicknessForm.Status != null && Item.WallThicknessForm.Status != FormStatus.InProgress;
            }
        }
        public PalletItem Item
        {
            get => _item;
            set => SetProperty(ref _item, value);
        }
        /// <summary>
        /// Each Show*Form flag needs its own form to exist and the preceding form in the chain
        /// (here wall thickness) to have status Pass.
        /// </summary>
        public bool ShowAssembleDisassembleForm
        {
            get
            {
                return Item.AssembleDisassembleForm != null && Item.WallThicknessForm.Status == FormStatus.Pass;
            }
        }
        public bool ShowMagneticParticleForm
        {
            get
            {
                return Item.MagneticParticleForm != null && Item.AssembleDisassembleForm.Status == FormStatus.Pass;
            }
        }
        public bool ShowWallThicknessForm
        {
            get
            {
                return Item.WallThicknessForm != null && Item.VisualInspectionForm.Status == FormStatus.Pass;
            }
        }
        /// <summary>
        /// Green for Pass, a fixed hex color for Fail, and white otherwise, including a missing
        /// form, an in-progress form or one with no status.
        /// </summary>
        public Color WallThicknessFrameColor
        {
            get
            {
                if (Item.WallThicknessForm != null && Item.WallThicknessForm.Status == FormStatus.Pass) return Color.Green;
                if (Item.WallThicknessForm != null && Item.WallThicknessForm.Status == FormStatus.Fail) return Color.FromHex("#a90329");
                return Color.White;
            }
        }
        /// <summary>
        /// White text when the form exists and is not InProgress (a null status included),
        /// otherwise a fixed hex color.
        /// </summary>
        public Color WallThicknessFrameLabelColor
        {
            get
            {
                if (Item.WallThicknessForm != null && Item.WallThicknessForm.Status != FormStatus.InProgress) return Color.White;
                return Color.FromHex("#0C61A1");
            }
        }
        /// <summary>
        /// Once the form is past InProgress this returns the count of non-null UT readings as text;
        /// for example, UTValues {1.2, null, 0.9} gives "2". In every other case it returns "0".
        /// </summary>
        public string WallThicknessProgress
        {
            get
            {
                if (Item.WallThicknessForm != null && Item.WallThicknessForm.Status != FormStatus.InProgress)
                {
                    return Item.WallThicknessForm.UTValues.Count(n => n != null).ToString();
                }

                return "0";
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Raises change for three derived flags only; ShowWallThicknessForm and the wall-thickness
        /// color and progress properties are not refreshed here.
        /// </summary>
        public void RefreshProperties()
        {
            OnPropertyChanged(nameof(ShowMagneticParticleForm));
            OnPropertyChanged(nameof(ShowAssembleDisassembleForm));
            OnPropertyChanged(nameof(IsWallThicknessCompleted));
        }
        /// <summary>
        /// Records the assemble/disassemble result. A Pass unlocks magnetic particle by setting its
        /// status to InProgress, and ShowMagneticParticleForm is raised because it reads this
        /// form's status.
        /// </summary>
        public void SetAssembleDisassemble(FormStatus status, string comments, byte[] picture)
        {
            Item.AssembleDisassembleForm.Status = status;
            Item.AssembleDisassembleForm.Comments = comments;
            Item.AssembleDisassembleForm.Picture = new Attachment { FileBytes = picture };

            if (status == FormStatus.Pass && Item.MagneticParticleForm != null)
            {
                Item.MagneticParticleForm.Status = FormStatus.InProgress;
            }

            IsSubmitingAssemblyDisassembly = false;
            OnPropertyChanged(nameof(ShowMagneticParticleForm));
        }
        /// <summary>
        /// Stores the three component entries and moves the row from filling to submitting.
        /// Submitting is turned on before filling is turned off, so IsShowingFormSummary never
        /// becomes true between the two steps.
        /// </summary>
        public void SetAssembleDisassembleValues(AssembleDisassembleItem kits, AssembleDisassembleItem seals, AssembleDisassembleItem rings)
        {
            Item.AssembleDisassembleForm.Kits = kits;
            Item.AssembleDisassembleForm.Seals = seals;
            Item.AssembleDisassembleForm.Rings = rings;
            IsSubmitingAssemblyDisassembly = true;
            IsFillingAssembleDisassemble = false;
        }
        /// <summary>
        /// Records the magnetic particle result; as the last form in the chain it unlocks nothing
        /// and raises no Show* change.
        /// </summary>
        public void SetMagneticParticle(FormStatus status, string comments, byte[] picture)
        {
            Item.MagneticParticleForm.Status = status;
            Item.MagneticParticleForm.Comments = comments;
            Item.MagneticParticleForm.Picture = new Attachment { FileBytes = picture };
            IsSubmitingMagneticParticle = false;
        }
        /// <summary>
        /// Stores the three calibration dates, any of which may be null, then moves from filling to
        /// submitting in the same order as SetAssembleDisassembleValues.
        /// </summary>
        public void SetMagneticParticleValues(DateTime? annualGaugeCALDate, DateTime? blackLightCalDate, DateTime? gaugeCALDate)
        {
            Item.MagneticParticleForm.AnnualGaugeCALDate = annualGaugeCALDate;
            Item.MagneticParticleForm.BlackLightCalDate = blackLightCalDate;
            Item.MagneticParticleForm.GaugeCALDate = gaugeCALDate;
            IsSubmitingMagneticParticle = true;
            IsFillingMagneticParticle = false;
        }
        /// <summary>
        /// Visual inspection has no submitting step, so this clears the filling flag directly;
        /// ShowWallThicknessForm is raised because it reads this form's status.
        /// </summary>
        public void SetVisualInspection(FormStatus status, string comments, byte[] picture)
        {
            Item.VisualInspectionForm.Status =  status;
            Item.VisualInspectionForm.Comments = comments;
            Item.VisualInspectionForm.Picture = new Attachment{ FileBytes = picture };
            IsFillingVisualInspection = false;
            OnPropertyChanged(nameof(ShowWallThicknessForm));
        }
        /// <summary>
        /// Records the wall-thickness result. A Pass sets assemble/disassemble to InProgress, and
        /// then every property derived from this form's status is raised.
        /// </summary>
        public void SetWallThickness(FormStatus status, string comments, byte[] picture)
        {
            Item.WallThicknessForm.Status = status;
            Item.WallThicknessForm.Comments = comments;
            Item.WallThicknessForm.Picture = new Attachment { FileBytes = picture };

            if (status == FormStatus.Pass && Item.AssembleDisassembleForm != null)
            {
                Item.AssembleDisassembleForm.Status = FormStatus.InProgress;
            }

            IsSubmitingWallThickness = false;
            OnPropertyChanged(nameof(ShowAssembleDisassembleForm));
            OnPropertyChanged(nameof(IsWallThicknessCompleted));
            OnPropertyChanged(nameof(WallThicknessProgress));
            OnPropertyChanged(nameof(WallThicknessFrameColor));
            OnPropertyChanged(nameof(WallThicknessFrameLabelColor));
        }
        /// <summary>
        /// The array is stored as given; WallThicknessProgress later counts its non-null entries.
        /// </summary>
        public void SetWallThicknessValues(double?[] utValues)
        {
            Item.WallThicknessForm.UTValues = utValues;
            IsSubmitingWallThickness = true;
            IsFillingWallThickness = false;
        }
        /// <summary>
        /// Clears all seven flags, which leaves IsShowingFormSummary true; each setter raises its
        /// own change.
        /// </summary>
        public void ShowFormSummary()
        {
            IsFillingAssembleDisassemble = false;
            IsFillingVisualInspection = false;
            IsFillingWallThickness = false;
            IsFillingMagneticParticle = false;
            IsSubmitingWallThickness = false;
            IsSubmitingAssemblyDisassembly = false;
            IsSubmitingMagneticParticle = false;
        }
        #endregion
    }
}
