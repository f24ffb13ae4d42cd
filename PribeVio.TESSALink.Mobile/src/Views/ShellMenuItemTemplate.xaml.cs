/*
 * Code-behind for a menu template whose dynamicMenu area shows the options view announced by the
 * app's static OnOptionPageChanged event.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using Xamarin.Forms;

    public partial class ShellMenuItemTemplate : ContentView
    {
        public ShellMenuItemTemplate()
        {
            InitializeComponent();

            // The handler stays subscribed to the static event while this view has a parent.
            App.OnOptionPageChanged += App_OnOptionPageChanged;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Removing first keeps one subscription however often the parent changes, and a null
            // parent leaves the view detached from the static event.
            App.OnOptionPageChanged -= App_OnOptionPageChanged;
            if (Parent != null)
                App.OnOptionPageChanged += App_OnOptionPageChanged;
        }

        private void App_OnOptionPageChanged(ContentView optionsPage)
        {
            dynamicMenu.Children.Clear();
            if (optionsPage != null)
                dynamicMenu.Children.Add(optionsPage);
        }
    }
}
