/*
 * Empty view model that the main window shows from Load until login succeeds.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;

namespace PribeVio.TESSALink.ViewModels
{
    public class BusyViewModel : ViewModel, IBusyViewModel
    {
        public BusyViewModel(ICurrentUser currentUser) : base(currentUser)
        {

        }
    }
}
