using Rg.Plugins.Popup.Pages;

namespace PribeVio.TESSALink.Mobile.Popups
{
    /// <summary>Class LoadingPopup.</summary>
    /// <seealso cref="Rg.Plugins.Popup.Pages.PopupPage" />
    public partial class LoadingPopup : PopupPage
    {
        /// <summary>Initializes a new instance of the <see cref="LoadingPopup"/> class.</summary>
        /// <param name="message">string.</param>
        public LoadingPopup(string message = null)
        {
            // The constructor parameter is forwarded to the Message setter, which writes straight
            // to lblMessage, so the label must exist first.
            InitializeComponent();
            Message = message;
        }

        /// <summary>Gets or sets the message.</summary>
        /// <value>The message.</value>
        public string Message
        {
            // Message has no backing field; the label text is the only stored copy.
            get => lblMessage.Text;
            set => lblMessage.Text = value;
        }
    }
}
