/*
 * Lookup popup model for Template items that adds a name filter over the loaded list. Load creates
 * the filter command and fills FilteredListData with every item. OnFilter rebuilds that collection
 * from ListData. Confirming a selection writes the item's Id and the item itself into the target
 * object.
 */
using PribeVio.TESSALink.ViewModels.Assets;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using PribeVio.Ignite.ViewModels;
using PribeVio.Ignite.Mobile;

namespace PribeVio.TESSALink.Mobile.Popups
{
    public class TemplateLookupViewModel : IdNameValueObjectLookupViewModel<Template>
    {
        private string _filterCriteria;
        private ObservableCollection<Template> _filteredListData;
        protected override void OnConfirmSelection(Template selectedItem)
        {
            // If the selected item's runtime type has no Id property, an empty string is written
            // as the id.
            string id = string.Empty;
            var idProperty = selectedItem.GetType().GetProperty("Id");
            if (idProperty != null)
            {
                id = idProperty.GetValue(selectedItem).ToString();
            }

            SetPropertyValue(this.TargetObject, this.IdProperty, id);
            SetPropertyValue(this.TargetObject, this.ValueProperty, selectedItem);
        }
        public override void Load()
        {
            base.Load();
            this.FilterCommand = new RelayCommand(this.OnFilter);
            this.FilteredListData = new ObservableCollection<Template>(this.ListData.Select(x => { return x; }).ToArray());
        }

        public RelayCommand FilterCommand { get; set; }

        public ObservableCollection<Template> FilteredListData
        {
            get { return _filteredListData; }
            set { SetProperty(ref _filteredListData, value); }
        }

        public string FilterCriteria
        {
            get { return _filterCriteria; }
            set { SetProperty(ref _filterCriteria, value); }
        }

        private void OnFilter()
        {
            // Null or empty criteria restore the full list rather than matching nothing.
            if (string.IsNullOrEmpty(_filterCriteria))
            {
                this.FilteredListData = new ObservableCollection<Template>(this.ListData.Select(x => { return x; }).ToArray());
            }
            else
            {
                // This is a case-insensitive substring match on Name. For example, the criteria
                // "pum" keeps "Pump A" but drops "Valve".
                this.FilteredListData = new ObservableCollection<Template>(this.ListData.Where(x => x.Name.ToLowerInvariant().Contains(_filterCriteria.ToLowerInvariant())).ToArray());
            }
        }
    }
}
