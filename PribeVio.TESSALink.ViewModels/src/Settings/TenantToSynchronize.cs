/*
 * Bindable row for one tenant in a synchronize list, holding its id, its name and whether it is
 * selected. Each setter goes through the base class's SetProperty instead of assigning the field
 * directly.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.ViewModels.Settings
{
    public class TenantToSynchronize : BindableObject
    {
        private bool _isSelected;
        private string _tenantId;
        private string _tenantName;
        public bool IsSelected
        {
            get => _isSelected;            
            set => SetProperty(ref _isSelected, value);
        }
        public string TenantId
        {
            get => _tenantId;
            set => SetProperty(ref _tenantId, value);
        }
        public string TenantName
        {
            get => _tenantName;
            set => SetProperty(ref _tenantName, value);
        }
    }
}
