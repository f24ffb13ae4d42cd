/*
 * Shows one numbered ultrasonic-thickness reading as a tappable frame: white with a blue caption
 * while UTValue is null, green with white text once it holds a number. EditUTValueCommand
 * navigates to a FieldDetails page and passes it this view, the name of UTValue and
 * ConfirmValueCommand. Changes to UTValue, whether made through the setter or through a binding,
 * reach WallThicknessValueView_PropertyChanged. That handler recolours the frame and swaps the
 * value and empty labels on the main thread.
 */
using PribeVio.Ignite.Mobile.Controls;
using PribeVio.Ignite.Mobile.Services;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Services;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WallThicknessUTValueView
    {
        /// <summary>
        /// Defaults to 0 and is used only to build the title of the edit page.
        /// </summary>
        public static readonly BindableProperty UTPositionProperty = BindableProperty.Create("UTPosition", typeof(int), typeof(WallThicknessUTValueView), default(int), BindingMode.OneWay);
        /// <summary>
        /// A null default means a new view starts in the empty, white-frame state.
        /// </summary>
        public static readonly BindableProperty UTValueProperty = BindableProperty.Create("UTValue", typeof(double?), typeof(WallThicknessUTValueView), null, BindingMode.OneWay);

        public WallThicknessUTValueView()
        {
            // The commands are assigned before InitializeComponent because these properties raise
            // no change notification, so a value set later would not reach bindings that already
            // exist.
            EditUTValueCommand = new RelayCommandAsync(OnEditUTValue);
            ConfirmValueCommand = new RelayCommandAsync(OnConfirmValue);
            PropertyChanged += WallThicknessValueView_PropertyChanged;
            InitializeComponent();
        }

        public ICommand ConfirmValueCommand { get; set; }

        public ICommand EditUTValueCommand { get; set; }

        public Color FrameBackgroundColor
        {
            get
            {
                if (!HasValue) return Color.White;

                return Color.Green;
            }
        }

        public Color FrameLabelColor
        {
            get
            {
                if (!HasValue) return Color.FromHex("#0C61A1");

                return Color.White;
            }
        }

        /// <summary>
        /// Drives both colour properties and decides whether value_label or empty_value_label is
        /// shown.
        /// </summary>
        public bool HasValue { get { return UTValue.HasValue; } }

        public int UTPosition
        {
            get { return (int)GetValue(UTPositionProperty); }
            set { SetValue(UTPositionProperty, value); }
        }

        public double? UTValue
        {
            get { return (double?)GetValue(UTValueProperty); }
            set
            {
                // Bindings call SetValue directly and skip this setter, so the three notifications
                // below fire only on direct assignment; the PropertyChanged handler covers the
                // binding path.
                SetValue(UTValueProperty, value);

                OnPropertyChanged(nameof(HasValue));
                OnPropertyChanged(nameof(FrameBackgroundColor));
                OnPropertyChanged(nameof(FrameLabelColor));
            }
        }

        private async Task OnConfirmValue()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                //weird hack to force the controls to render
                //if the nullable float has a value, we are good, so jut redraw the controls
                //if the float is null, we are clearing the value.  Just hide and redraw
                System.Threading.Thread.Sleep(500);

                value_stack_layout.IsVisible = false;
                value_stack_layout.IsVisible = true;

                // When the value was cleared, only the layout is toggled and value_label stays
                // hidden as the change handler left it.
                if (HasValue)
                {
                    value_label.IsVisible = false;
                    value_label.IsVisible = true;
                }
            });
        }

        private async Task OnEditUTValue()
        {
            // The field is marked read-only when the view is disabled, so a disabled view still
            // opens the page. The title joins the text and position with no space, so position 5
            // gives "UT Value5".
            await App.BackgroundProcessingService.Navigate<FieldDetails>(new object[] { this, nameof(UTValue), "UT Value" + UTPosition, false, false, null, new Field { IsReadOnly = !IsEnabled }, false, false, ConfirmValueCommand });
        }

        private void WallThicknessValueView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Updates are skipped while the view is hidden, so a hidden view keeps its old colours
            // and labels until UTValue changes again while it is visible.
            if (e.PropertyName == nameof(UTValue) && IsVisible)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    frame_value.BackgroundColor = FrameBackgroundColor;
                    frame_value_label.TextColor = FrameLabelColor;
                    value_label.IsVisible = HasValue;
                    empty_value_label.IsVisible = !HasValue;
                });
            }
        }
    }
}
