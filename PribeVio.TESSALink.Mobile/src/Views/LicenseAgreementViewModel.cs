/*
 * Backs the license page: IsValid is a plain settable flag and Load does nothing.
 */
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Mobile.ViewModels;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class LicenseAgreementViewModel: DomainObject, IViewModel
    {
        public bool IsValid { get; set; }

        public async Task Load(params object[] values)
        {
        }
    }
}
