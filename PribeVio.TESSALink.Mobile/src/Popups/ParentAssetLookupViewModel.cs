using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PribeVio.TESSALink.Mobile.Popups
{
    /// <summary>
    /// Parent asset lookup: the filter text searches assets by number or serial number (of
    /// TenantId, or the current user's tenant when it is null); the asset being edited
    /// (CurrentAssetNumber) is never offered as its own parent. Rows are the asset id with its
    /// number as Name.
    /// </summary>
    public class ParentAssetLookupViewModel : IdNameValueObjectLookupViewModel<IdNameValueObject>
    {
        private string _filterCriteria;
        private ObservableCollection<IdNameValueObject> _filteredListData = new ObservableCollection<IdNameValueObject>();

        public ParentAssetLookupViewModel()
        {
            FilterCommand = new RelayCommand(OnFilter);
        }

        public string CurrentAssetNumber { get; set; }

        public RelayCommand FilterCommand { get; set; }

        public string FilterCriteria
        {
            get => _filterCriteria;
            set => SetProperty(ref _filterCriteria, value);
        }

        public ObservableCollection<IdNameValueObject> FilteredListData
        {
            get => _filteredListData;
            set => SetProperty(ref _filteredListData, value);
        }

        public string TenantId { get; set; }

        private async void OnFilter()
        {
            if (string.IsNullOrWhiteSpace(FilterCriteria))
            {
                FilteredListData = new ObservableCollection<IdNameValueObject>();
                return;
            }

            try
            {
                var assets = await App.DomainServiceProxy.GetServiceProxy<IAssetDomainService>(App.CurrentSessionService.GetUseConnectedServices())
                    .SearchByNumberOrSerialNumber(TenantId ?? App.CurrentUser.TenantId, FilterCriteria.Trim(), null, null, false);

                FilteredListData = new ObservableCollection<IdNameValueObject>((assets ?? new Model.Assets.IAsset[0])
                    .Where(x => x.Number != CurrentAssetNumber)
                    .Select(x => IdNameValueObject.CreateNew(x.Id, x.Number)));
            }
            catch (Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }
    }
}
