using PribeVio.Ignite;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.Model.Workflows;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// This class describes the contract of a ViewModel for this view
    /// </summary>
    public class AssetFormFieldAttachmentListViewModel : DomainObject, IViewModel
    {
        /// <summary>
        /// This property flags if the input on this viewmodel is valid for the initial handling of being called in a modal async function
        /// </summary>
        public bool IsValid => true;

        /// <summary>
        /// Load ignores its arguments and does no work, and IsValid is always true, so opening this
        /// view model modally never fails validation and never loads data.
        /// </summary>
        public async Task Load(params object[] values)
        {
        }
    }
}
