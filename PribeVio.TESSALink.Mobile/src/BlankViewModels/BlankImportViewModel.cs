/*
 * An IImportViewModel with no state or behavior of its own; its constructor does nothing.
 */
using PribeVio.TESSALink.Domain.Import;
using PribeVio.TESSALink.ViewModels.Import;

namespace PribeVio.TESSALink.Mobile.BlankViewModels
{
    public class BlankImportViewModel : IImportViewModel
    {
        #region Constructor(s)
        public BlankImportViewModel()
        {
        }
        #endregion Constructor(s)
    }
}
