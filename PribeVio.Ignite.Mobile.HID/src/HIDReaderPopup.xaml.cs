using System;
using System.Linq;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using PribeVio.Ignite.Mobile.Services;

namespace PribeVio.Ignite.Mobile.HID
{
    /// <summary>
    /// HID reader popup view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HIDReaderPopup : PopupPage
    {
        /// <summary>
        /// Key strokes.
        /// </summary>
        private readonly IKeyboardService _keyboardService;

        /// <summary>
        /// Variable to check the duplicate keyboard event is triggered
        /// Editor text changed event is triggered while reading chip,
        /// where event is getting triggered twice and once while clearing
        /// the data, we need check to ignore the duplicate events.
        /// </summary>
        private bool duplicateSeen;

        /// <summary>
        /// Chip Id's read event.
        /// </summary>
        public event Action<string[]> ChipIdsRead = e => { };

        /// <summary>
        /// Polls the editor every 500 ms; created on the first text change and restarted after each
        /// tick.
        /// </summary>
        Timer _timer;

        string currentValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="HIDReaderPopup"/> class.
        /// </summary>
        /// <param name="hidReaderViewModel">Wedge reader view model.</param>
        public HIDReaderPopup(IHIDReaderViewModel hidReaderViewModel, IKeyboardService keyboardService)
        {
            currentValue = string.Empty;

            InitializeComponent();

            _keyboardService = keyboardService ?? throw new IgniteException(nameof(keyboardService));

            BindingContext = hidReaderViewModel ?? throw new IgniteException(nameof(hidReaderViewModel));

            Appearing += WedgeReaderView_Appearing;
            Disappearing += WedgeReaderView_Disappearing;
            hidListEditor.TextChanged += HidListEditor_TextChanged;
        }

        /// <summary>
        /// Starts polling on text input; a new timer is only built when none exists or the current
        /// one is stopped.
        /// </summary>
        private void HidListEditor_TextChanged(object sender, EventArgs e)
        {
            if (_timer == null || !_timer.Enabled)
            {
                _timer = new Timer(500);
                _timer.Elapsed += (timerSender, timerEventArgs) =>
                {
                    // Stopped while the text is examined so ticks cannot overlap; restarted at the
                    // end.
                    _timer.Stop();

                    if (!string.IsNullOrEmpty(hidListEditor.Text))
                    {
                        // Input is reported only after two ticks see the same text, so IDs still
                        // being typed are not split early.
                        if (string.IsNullOrEmpty(currentValue) || currentValue != hidListEditor.Text)
                        {
                            currentValue = hidListEditor.Text;
                        }
                        else if (currentValue == hidListEditor.Text)
                        {
                            // One chip ID per line; blank lines from trailing newlines are
                            // dropped.
                            var chipIds = (hidListEditor.Text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries));

                            if (chipIds != null && chipIds.Any() && duplicateSeen == false) // To  avoid duplicate call since bonding event fires twice after chip is scanned.
                            {
                                // Set before raising the event so the IDs are reported at most
                                // once until the popup appears again.
                                duplicateSeen = true;

                                ChipIdsRead.Invoke(chipIds);
                            }
                        }
                    }

                    _timer.Start();
                };
            }

            _timer.Start();
        }

        void WedgeReaderView_Appearing(object sender, EventArgs e)
        {
            hidListEditor.Focus();

            // Reopening the popup allows one new report.
            duplicateSeen = false;
        }

        void WedgeReaderView_Disappearing(object sender, EventArgs e)
        {
            // Clearing the text raises TextChanged, which may restart the timer; stopping it
            // afterwards ends polling.
            currentValue = string.Empty;
            hidListEditor.Text = string.Empty;

            if(_timer != null)
            {
                _timer.Stop();
            }
        }
    }
}
