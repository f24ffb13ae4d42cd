/*
 * Lookup popup for reorder contacts. The base Load fills ListData, and OnFilter copies it into
 * FilteredListData, keeping only the contacts whose e-mail contains the filter text, ignoring
 * case. FilterCommand runs the filter again; setting FilterCriteria alone changes nothing on
 * screen.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.ReorderContacts;
using System.Collections.ObjectModel;
using System.Linq;

namespace PribeVio.TESSALink.Mobile.Popups
{
    /// <summary>
    /// Reorder contact lookup: the contacts are listed and filtered by their e-mail address.
    /// </summary>
    public class ReorderContactViewModel : IdNameValueObjectLookupViewModel<ReorderContact>
    {
        private string _filterCriteria;
        private ObservableCollection<ReorderContact> _filteredListData;

        public ReorderContactViewModel()
        {
            FilterCommand = new RelayCommand(OnFilter);
        }

        public RelayCommand FilterCommand { get; set; }

        public string FilterCriteria
        {
            get => _filterCriteria;
            set => SetProperty(ref _filterCriteria, value);
        }

        public ObservableCollection<ReorderContact> FilteredListData
        {
            get => _filteredListData;
            set => SetProperty(ref _filteredListData, value);
        }

        public override void Load()
        {
            base.Load();
            // Filtering right after the base load shows the full list before any filter text is
            // typed.
            OnFilter();
        }

        private void OnFilter()
        {
            var contacts = ListData ?? new ObservableCollection<ReorderContact>();

            // An empty filter keeps every contact. Otherwise contacts with no e-mail are dropped,
            // and a filter of "Sales" matches any e-mail that contains "sales".
            FilteredListData = new ObservableCollection<ReorderContact>(string.IsNullOrEmpty(FilterCriteria)
                ? contacts
                : contacts.Where(x => x.Email != null && x.Email.ToLowerInvariant().Contains(FilterCriteria.ToLowerInvariant())));
        }
    }
}
