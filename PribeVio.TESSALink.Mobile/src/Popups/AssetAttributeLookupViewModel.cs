/*
 * Keeps a filtered copy of the base lookup's ListData for binding. Load creates FilterCommand and
 * seeds FilteredListData with every item. Running FilterCommand rebuilds FilteredListData from
 * ListData, using FilterCriteria as a case-insensitive substring match on Name.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink;
using PribeVio.TESSALink.Domain;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PribeVio.TESSALink.Model.Attributes;

namespace PribeVio.TESSALink.Mobile.Popups
{
    public class AssetAttributeLookupViewModel : IdNameValueObjectLookupViewModel<PribeVio.TESSALink.Model.Attributes.Attribute>
    {
        private string _filterCriteria;
        private ObservableCollection<PribeVio.TESSALink.Model.Attributes.Attribute> _filteredListData;

        public override void Load()
        {
            // This runs before ListData is copied below, so the seed holds whatever ListData
            // contains once base.Load returns.
            base.Load();

            FilterCommand = new RelayCommand(OnFilter);
            FilteredListData = new ObservableCollection<PribeVio.TESSALink.Model.Attributes.Attribute>(ListData.Select(x => x).ToArray());
        }

        public RelayCommand FilterCommand { get; set; }

        public ObservableCollection<Model.Attributes.Attribute> FilteredListData { get => _filteredListData; set => SetProperty(ref _filteredListData, value); }

        public string FilterCriteria { get => _filterCriteria; set => SetProperty(ref _filterCriteria, value); }

        private void OnFilter()
        {
            // Null or empty criteria restore the full list. Otherwise both sides are lowercased,
            // so the criteria "tem" keeps an attribute named "Temperature".
            if (string.IsNullOrEmpty(_filterCriteria))
                FilteredListData = new ObservableCollection<Model.Attributes.Attribute>(ListData.Select(x => x).ToArray());
            else
                FilteredListData = new ObservableCollection<PribeVio.TESSALink.Model.Attributes.Attribute>(ListData.Where(x => x.Name.ToLowerInvariant().Contains(_filterCriteria.ToLowerInvariant())).ToArray());
        }
    }
}
