namespace PribeVio.TESSALink.Mobile.Views
{
    using Xamarin.Forms;

    public partial class ShellView : Shell
    {
        public ShellView(ShellViewModel shellViewModel) : base()
        {
            InitializeComponent();
            BindingContext = shellViewModel;

            // Subscribes to the static event with an empty handler, which keeps the shell
            // referenced by App.
            App.OnOptionPageChanged += App_OnOptionPageChanged;
        }

        /// <summary>
        /// A page that is not an ExtendedContentPage has no back command of its own and gets the
        /// Shell's default back navigation. Otherwise blocks the UI thread until the go-back command
        /// finishes and returns true, which stops the default back navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!(CurrentPage is Components.ExtendedContentPage))
                return base.OnBackButtonPressed();
            ((ShellViewModel)BindingContext).GoBackCommand.ExecuteAsync().Wait();
            return true;
        }

        private void App_OnOptionPageChanged(ContentView optionsPage) { }
    }
}
