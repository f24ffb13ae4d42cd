/*
 * Edits the three calibration dates of a pallet row's magnetic particle form in a Xamarin.Forms
 * view. Each time the view becomes visible, it copies the stored dates from the bound row's item
 * form into its own properties. Any date not yet set starts as today. Submit passes the edited
 * dates to the row through SetMagneticParticleValues. ResetRow reloads the stored dates and clears
 * the row's four IsFilling flags. PalletItemRow must be bound before the view is shown or a
 * handler runs, since every path dereferences it.
 */
using System;
using Xamarin.Forms;


namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    public partial class MagneticParticleView : ContentView
    {
        /// <summary>
        /// No change callback is registered, so setting IsReadOnly only stores the value for
        /// bindings to read.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(MagneticParticleView), defaultValue: false, propertyChanged: null);
        /// <summary>
        /// Two-way, so a row assigned from inside the view also flows back to the binding source.
        /// </summary>
        public static readonly BindableProperty PalletItemRowProperty = BindableProperty.Create(nameof(PalletItemRow), typeof(PalletItemRow), typeof(MagneticParticleView), defaultBindingMode: BindingMode.TwoWay);

        public MagneticParticleView()
        {
            InitializeComponent();
            // The view listens to its own PropertyChanged, which lets it reload the dates whenever
            // it is made visible.
            PropertyChanged += MagneticParticleView_PropertyChanged;
        }

        /// <summary>
        /// The date properties are plain CLR properties that raise PropertyChanged so XAML bindings
        /// refresh. They hold edits until Submit hands them to the row.
        /// </summary>
        public DateTime? AnnualGaugeCALDate
        {
            get => _annualGaugeCALDate;
            set { _annualGaugeCALDate = value; OnPropertyChanged(); }
        }
        private DateTime? _annualGaugeCALDate;

        public DateTime? BlackLightCalDate
        {
            get => _blackLightCalDate;
            set { _blackLightCalDate = value; OnPropertyChanged(); }
        }
        private DateTime? _blackLightCalDate;

        public DateTime? GaugeCALDate
        {
            get => _gaugeCALDate;
            set { _gaugeCALDate = value; OnPropertyChanged(); }
        }
        private DateTime? _gaugeCALDate;

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public PalletItemRow PalletItemRow
        {
            get => (PalletItemRow)GetValue(PalletItemRowProperty);
            set => SetValue(PalletItemRowProperty, value);
        }

        /// <summary>
        /// Copies the item's stored form dates into the editable properties; a date not yet set
        /// starts as today, the date the picker shows. This throws if PalletItemRow, its Item or
        /// the form is null.
        /// </summary>
        void LoadValues()
        {
            AnnualGaugeCALDate = PalletItemRow.Item.MagneticParticleForm.AnnualGaugeCALDate ?? DateTime.Today;
            BlackLightCalDate = PalletItemRow.Item.MagneticParticleForm.BlackLightCalDate ?? DateTime.Today;
            GaugeCALDate = PalletItemRow.Item.MagneticParticleForm.GaugeCALDate ?? DateTime.Today;
        }

        void MagneticParticleView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to visible reloads; hiding does nothing. Unsubmitted edits are
            // therefore replaced by the stored dates the next time the view is shown.
            if ((e.PropertyName == IsVisibleProperty.PropertyName) && IsVisible)
            {
                LoadValues();
            }
        }

        void ResetRow(object sender, EventArgs e)
        {
            // Reloading first discards any unsaved date edits before the row leaves every filling
            // mode.
            LoadValues();            
            PalletItemRow.IsFillingAssembleDisassemble = false;
            PalletItemRow.IsFillingVisualInspection = false;
            PalletItemRow.IsFillingWallThickness = false;
            PalletItemRow.IsFillingMagneticParticle = false;
        }

        void Submit(object sender, EventArgs e)
        {
            // Unlike ResetRow, this leaves the row's IsFilling flags untouched.
            PalletItemRow.SetMagneticParticleValues(AnnualGaugeCALDate, BlackLightCalDate, GaugeCALDate);            
         }
     }
}
