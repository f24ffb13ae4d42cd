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
        /// Blocks the UI thread until the go-back command finishes. Returning true always stops the
        /// default back navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ((ShellViewModel)BindingContext).GoBackCommand.ExecuteAsync().Wait();
            return true;
        }

        private void App_OnOptionPageChanged(ContentView optionsPage) { }
    }
}
