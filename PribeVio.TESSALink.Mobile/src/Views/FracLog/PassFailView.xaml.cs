/*
 * Provides one pass/fail panel that serves whichever of four forms of the bound PalletItemRow its
 * IsVisualInspection, IsWallThickness, IsAssembleDisassemble or IsMagneticParticle flag selects.
 * The flags are tested in that order, and the first true one wins. Each time the view becomes
 * visible, LoadRow copies that form's status, comments and picture into local properties. The Pass
 * and Fail buttons change only the local Status, and Submit hands the local values to the row's
 * matching Set* method. ResetRow reloads the stored values and returns the row to its editing
 * state for that form.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Pallets;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PassFailView : ContentView
    {

        #region Fields
        /// <summary>
        /// Local edit buffer: these three values can differ from the stored form until Submit
        /// writes them out or LoadRow overwrites them.
        /// </summary>
        private string _comments;
        private byte[] _picture;
        private FormStatus _status;

        /// <summary>
        /// The first argument of each Create call must match the CLR property name for XAML
        /// bindings to resolve.
        /// </summary>
        public static readonly BindableProperty CommentsListProperty = BindableProperty.Create("CommentsList",
                                                                    typeof(ObservableCollection<string>),
                                                                    typeof(PassFailView),
                                                                    new ObservableCollection<string>(),
                                                                    BindingMode.TwoWay);
        public static readonly BindableProperty IsAssembleDisassembleProperty = BindableProperty.Create("IsAssembleDisassemble",
                                                                    typeof(bool),
                                                                    typeof(PassFailView),
                                                                    default(bool),
                                                                    BindingMode.TwoWay);
        public static readonly BindableProperty IsMagneticParticleProperty = BindableProperty.Create("IsMagneticParticle",
                                                                    typeof(bool),
                                                                    typeof(PassFailView),
                                                                    default(bool),
                                                                    BindingMode.TwoWay);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly",
                                                                    typeof(bool),
                                                                    typeof(PassFailView),
                                                                    default(bool),
                                                                    BindingMode.TwoWay);
        public static readonly BindableProperty IsVisualInspectionProperty = BindableProperty.Create("IsVisualInspection",
                                                                    typeof(bool),
                                                                    typeof(PassFailView),
                                                                    default(bool),
                                                                    BindingMode.TwoWay);
        public static readonly BindableProperty IsWallThicknessProperty = BindableProperty.Create(nameof(IsWallThickness),
                                                                    typeof(bool),
                                                                    typeof(PassFailView),
                                                                    default(bool),
                                                                    BindingMode.TwoWay);
        /// <summary>
        /// One-way: the view reads the row and calls its methods but never replaces it.
        /// </summary>
        public static readonly BindableProperty PalletItemRowProperty = BindableProperty.Create("PalletItemRow",
                                                                    typeof(PalletItemRow),
                                                                    typeof(PassFailView),
                                                                    default(PalletItemRow),
                                                                    BindingMode.OneWay);
        #endregion

        public PassFailView()
        {
            // Created before InitializeComponent; the property raises no change notification, so
            // bindings applied while the XAML loads must find the command already set.
            AddPictureCommand = new RelayCommandAsync(OnAddPicture);

            InitializeComponent();

            // Used to reload the form's stored values each time the view is shown.
            PropertyChanged += VisualInspectionView_PropertyChanged;
        }

        #region Properties
        public ICommand AddPictureCommand { get; set; }
        public string Comments
        {
            get => _comments;
            set
            {
                _comments = value;
                OnPropertyChanged(nameof(Comments));
            }
        }
        public ObservableCollection<string> CommentsList
        {
            get { return (ObservableCollection<string>)GetValue(CommentsListProperty); }
            set { SetValue(CommentsListProperty, value); }
        }
        /// <summary>
        /// False for both a null and an empty array.
        /// </summary>
        public bool HasPicture => Picture?.Length > 0;
        public bool IsAssembleDisassemble
        {
            get { return (bool)GetValue(IsAssembleDisassembleProperty); }
            set { SetValue(IsAssembleDisassembleProperty, value); }
        }
        public bool IsFailSelected => Status == FormStatus.Fail;
        public bool IsMagneticParticle
        {
            get { return (bool)GetValue(IsMagneticParticleProperty); }
            set { SetValue(IsMagneticParticleProperty, value); }
        }
        public bool IsPassSelected => Status == FormStatus.Pass;
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        public bool IsVisualInspection
        {
            get { return (bool)GetValue(IsVisualInspectionProperty); }
            set { SetValue(IsVisualInspectionProperty, value); }
        }
        public bool IsWallThickness
        {
            get { return (bool)GetValue(IsWallThicknessProperty); }
            set { SetValue(IsWallThicknessProperty, value); }
        }
        public PalletItemRow PalletItemRow
        {
            get => (PalletItemRow)GetValue(PalletItemRowProperty);
            set => SetValue(PalletItemRowProperty, value);
        }
        public byte[] Picture
        {
            get => _picture;
            set
            {
                _picture = value;
                OnPropertyChanged(nameof(Picture));
                OnPropertyChanged(nameof(HasPicture));
            }
        }
        public FormStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
                OnPropertyChanged(nameof(IsPassSelected));
                OnPropertyChanged(nameof(IsFailSelected));
            }
        }
        /// <summary>
        /// Computed from the form flags with no notification of its own; LoadRow raises its change.
        /// Returns an empty string when no flag is set.
        /// </summary>
        public string Title
        {
            get
            {
                if (IsVisualInspection) return "Visual Inspection";
                if (IsWallThickness) return "Wall Thickness";
                if (IsAssembleDisassemble) return "Assemble/Disassemble";
                if (IsMagneticParticle) return "Magnetic Particle";

                return "";
            }
        }
        #endregion

        #region Commands

        private void Fail(object sender, EventArgs e)
        {
            Status = FormStatus.Fail;
        }
        /// <summary>
        /// Opens the field details page with this view, the Picture property name and a Field that
        /// copies IsReadOnly. Any exception is shown as an error alert instead of escaping the
        /// command.
        /// </summary>
        private async Task OnAddPicture()
        {
            try
            {
                await App.BackgroundProcessingService.Navigate<Components.FieldDetails>(this, nameof(Picture), "Picture", false, false, null, new Components.Field { IsReadOnly = IsReadOnly }, false, false);
            }
            catch (Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// Pass and Fail only change the local Status; nothing reaches the row until Submit.
        /// </summary>
        private void Pass(object sender, EventArgs e)
        {
            Status = FormStatus.Pass;
        }
        /// <summary>
        /// Discards local edits by reloading the stored form, then puts the row back into editing
        /// for this form.
        /// </summary>
        private void ResetRow(object sender, EventArgs e)
        {
            LoadRow();

            if (IsVisualInspection)
            {
                // The chained assignment sets all four filling flags to false; visual inspection
                // has no submitting flag to clear.
                PalletItemRow.IsFillingAssembleDisassemble =
                PalletItemRow.IsFillingVisualInspection =
                PalletItemRow.IsFillingWallThickness =
                PalletItemRow.IsFillingMagneticParticle = false;
            }
            else if (IsWallThickness)
            {
                // Re-entering filling while leaving submitting keeps IsShowingFormSummary false.
                PalletItemRow.IsFillingWallThickness = true;
                PalletItemRow.IsSubmitingWallThickness = false;
            }
            else if (IsAssembleDisassemble)
            {
                PalletItemRow.IsFillingAssembleDisassemble = true;
                PalletItemRow.IsSubmitingAssemblyDisassembly = false;
            }
            else if (IsMagneticParticle)
            {
                PalletItemRow.IsFillingMagneticParticle = true;
                PalletItemRow.IsSubmitingMagneticParticle = false;
            }
        }
        /// <summary>
        /// Does nothing when no form flag is set. A null Picture is still passed to the row, which
        /// wraps it in a new Attachment.
        /// </summary>
        private void Submit(object sender, EventArgs e)
        {
            if (IsVisualInspection)
            {
                PalletItemRow.SetVisualInspection(Status, Comments, Picture);
            }
            else if (IsWallThickness)
            {
                PalletItemRow.SetWallThickness(Status, Comments, Picture);
            }
            else if (IsAssembleDisassemble)
            {
                PalletItemRow.SetAssembleDisassemble(Status, Comments, Picture);
            }
            else if (IsMagneticParticle)
            {
                PalletItemRow.SetMagneticParticle(Status, Comments, Picture);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Setting Status also raises IsPassSelected and IsFailSelected, so the buttons follow the
        /// stored result.
        /// </summary>
        private void LoadRow()
        {
            if (IsVisualInspection)
            {
                // The visual-inspection status is assigned as is, so it is non-nullable. The other
                // three are nullable, and GetValueOrDefault turns null into the enum's default
                // value.
                Status = PalletItemRow.Item.VisualInspectionForm.Status;
                Comments = PalletItemRow.Item.VisualInspectionForm.Comments;
                // A form with no attachment yields a null Picture, so HasPicture is false.
                Picture = PalletItemRow.Item.VisualInspectionForm.Picture?.FileBytes;              
            }
            else if (IsWallThickness)
            {
                Status = PalletItemRow.Item.WallThicknessForm.Status.GetValueOrDefault();
                Comments = PalletItemRow.Item.WallThicknessForm.Comments;
                Picture = PalletItemRow.Item.WallThicknessForm.Picture?.FileBytes;
            }
            else if (IsAssembleDisassemble)
            {
                Status = PalletItemRow.Item.AssembleDisassembleForm.Status.GetValueOrDefault();
                Comments = PalletItemRow.Item.AssembleDisassembleForm.Comments;
                Picture = PalletItemRow.Item.AssembleDisassembleForm.Picture?.FileBytes;
            }
            else if (IsMagneticParticle)
            {
                Status = PalletItemRow.Item.MagneticParticleForm.Status.GetValueOrDefault();
                Comments = PalletItemRow.Item.MagneticParticleForm.Comments;
                Picture = PalletItemRow.Item.MagneticParticleForm.Picture?.FileBytes;
            }

            OnPropertyChanged(nameof(Title));
        }
        /// <summary>
        /// Reacts only when IsVisible changes to true, so every showing reloads the stored values
        /// and drops unsubmitted local edits.
        /// </summary>
        private void VisualInspectionView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsVisible) && IsVisible)
            {
                LoadRow();
            }
        }
        #endregion

    }
}
