/*
 * Edits the six wall-thickness readings of one pallet item row before they are saved. Each time
 * the view becomes visible, the readings are copied from
 * PalletItemRow.Item.WallThicknessForm.UTValues into six local properties. Edits stay local until
 * Submit hands them back through PalletItemRow.SetWallThicknessValues. ResetRow discards local
 * edits by reloading them, then clears the row's four IsFilling flags. PalletItemRow must be set,
 * with at least six UT values, before the view is shown.
 */
using PribeVio.Ignite.Mobile.Controls;
using PribeVio.Ignite.Mobile.Services;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Services;
using System;
using System.ComponentModel;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WallThicknessView
    {
        /// <summary>
        /// The two-way mode lets the view push this flag back to its binding source; the default,
        /// false, means editable.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool), typeof(WallThicknessView), false, BindingMode.TwoWay);
        /// <summary>
        /// Must hold a row with a populated wall-thickness form before IsVisible turns true,
        /// because LoadValues dereferences it without null checks.
        /// </summary>
        public static readonly BindableProperty PalletItemRowProperty = BindableProperty.Create("PalletItemRow", typeof(PalletItemRow), typeof(WallThicknessView), null, BindingMode.OneWay);

        /// <summary>
        /// These are working copies of the six readings, and nothing here writes them to
        /// PalletItemRow except Submit.
        /// </summary>
        private double? _utValue1;
        private double? _utValue2;
        private double? _utValue3;
        private double? _utValue4;
        private double? _utValue5;
        private double? _utValue6;

        public WallThicknessView()
        {
            InitializeComponent();

            PropertyChanged += WallThicknessView_PropertyChanged;
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public PalletItemRow PalletItemRow
        {
            get { return (PalletItemRow)GetValue(PalletItemRowProperty); }
            set { SetValue(PalletItemRowProperty, value); }
        }
        
        /// <summary>
        /// Each setter raises change notification even when the value is unchanged, so bindings
        /// refresh on every LoadValues call.
        /// </summary>
        public double? UTValue1
        {
            get { return _utValue1; }
            set
            {
                _utValue1 = value;

                OnPropertyChanged(nameof(UTValue1));
            }
        }

        public double? UTValue2
        {
            get { return _utValue2; }
            set
            {
                _utValue2 = value;

                OnPropertyChanged(nameof(UTValue2));
            }
        }

        public double? UTValue3
        {
            get { return _utValue3; }
            set
            {
                _utValue3 = value;

                OnPropertyChanged(nameof(UTValue3));
            }
        }

        public double? UTValue4
        {
            get { return _utValue4; }
            set
            {
                _utValue4 = value;

                OnPropertyChanged(nameof(UTValue4));
            }
        }

        public double? UTValue5
        {
            get { return _utValue5; }
            set
            {
                _utValue5 = value;

                OnPropertyChanged(nameof(UTValue5));
            }
        }

        public double? UTValue6
        {
            get { return _utValue6; }
            set
            {
                _utValue6 = value;

                OnPropertyChanged(nameof(UTValue6));
            }
        }

        /// <summary>
        /// Index 0 maps to UTValue1 through index 5 to UTValue6, so a null at UTValues[2] leaves
        /// UTValue3 null. A collection with fewer than six entries throws an out-of-range exception
        /// here.
        /// </summary>
        private void LoadValues()
        {
            UTValue1 = PalletItemRow.Item.WallThicknessForm.UTValues[0];
            UTValue2 = PalletItemRow.Item.WallThicknessForm.UTValues[1];
            UTValue3 = PalletItemRow.Item.WallThicknessForm.UTValues[2];
            UTValue4 = PalletItemRow.Item.WallThicknessForm.UTValues[3];
            UTValue5 = PalletItemRow.Item.WallThicknessForm.UTValues[4];
            UTValue6 = PalletItemRow.Item.WallThicknessForm.UTValues[5];
        }

        private void ResetRow(object sender, EventArgs e)
        {
            // Reloading overwrites any unsaved edits with the form's stored values, and then all
            // four flags are cleared, whichever of them was set.
            LoadValues();
            PalletItemRow.IsFillingAssembleDisassemble = false;
            PalletItemRow.IsFillingVisualInspection = false;
            PalletItemRow.IsFillingWallThickness = false;
            PalletItemRow.IsFillingMagneticParticle = false;
        }

        private void Submit(object sender, EventArgs e)
        {
            // The array keeps reading order, with UTValue1 at index 0 matching the indexes
            // LoadValues reads from, and null readings are passed through unchanged.
            PalletItemRow.SetWallThicknessValues(new double?[] { UTValue1, UTValue2, UTValue3, UTValue4, UTValue5, UTValue6 });
        }

        private void WallThicknessView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reloading on every show means values that were edited but not submitted are lost
            // when the view is hidden and shown again.
            if (e.PropertyName == nameof(IsVisible) && IsVisible)
            {
                LoadValues();
            }
        }
    }
}
