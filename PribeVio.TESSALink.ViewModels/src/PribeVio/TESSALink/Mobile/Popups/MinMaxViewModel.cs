/*
 * Popup view model holding one asset attribute, set through the base SetProperty helper, and a
 * CanUpdateMinMax flag.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.Mobile.Popups
{
    public class MinMaxViewModel : ViewModel
    {
        public MinMaxViewModel(ICurrentUser currentUser) : base(currentUser)
        {

        }

        /// <summary>
        /// Plain auto-property: assigning it does not go through SetProperty as AssetAttribute
        /// does.
        /// </summary>
        public bool CanUpdateMinMax
        {
            get; set;
        }

        private AssetAttribute _assetAttribute;

        public AssetAttribute AssetAttribute
        {
            get
            {
                return _assetAttribute;
            }
            set
            {
                SetProperty(ref _assetAttribute, value);
            }
        }
    }
}
