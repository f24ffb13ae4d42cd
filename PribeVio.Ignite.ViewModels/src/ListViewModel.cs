using System;
using System.Collections.ObjectModel;

namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// Base of a page that searches and lists entities of type T: the rows, the search, refresh,
    /// clear, create and delete commands, and the event that opens a row's details.
    /// </summary>
    public abstract class ListViewModel<T> : ViewModel
    {
        bool _canSearch;
        // Null until the page first loads rows: the list view models read a null Data as "not loaded yet".
        ObservableCollection<T> _data;

        protected ListViewModel(ICurrentUser currentUser) : base(currentUser)
        {
            SearchCommand = new RelayCommand(OnSearch);
            RefreshCommand = new RelayCommand(OnRefresh);
            ClearCommand = new RelayCommand(OnClear);
            DeleteCommand = new RelayCommand<T>(OnDelete);
            ViewDetailsCommand = new RelayCommand<T>(OnViewDetails);
        }

        /// <summary>
        /// Raised with the row whose details the user opens.
        /// </summary>
        public event Action<T> ViewDetails;

        /// <summary>
        /// Whether the search panel is open for new criteria.
        /// </summary>
        public bool CanSearch
        {
            get => _canSearch;
            set => SetProperty(ref _canSearch, value);
        }

        public RelayCommand ClearCommand { get; set; }

        public int Count => Data?.Count ?? 0;

        public RelayCommand CreateNewCommand { get; set; }

        public ObservableCollection<T> Data
        {
            get => _data;
            set
            {
                SetProperty(ref _data, value);
                OnPropertyChanged(nameof(Count));
            }
        }

        public RelayCommand<T> DeleteCommand { get; set; }

        public RelayCommand RefreshCommand { get; set; }

        public RelayCommand SearchCommand { get; set; }

        /// <summary>
        /// Opens a row's details (the row tapped in the list).
        /// </summary>
        public RelayCommand<T> ViewDetailsCommand { get; set; }

        public void OnViewDetails(T item)
        {
            ViewDetails?.Invoke(item);
        }

        protected virtual void OnClear()
        {
        }

        protected virtual void OnDelete(T item)
        {
        }

        protected virtual void OnRefresh()
        {
        }

        protected virtual void OnSearch()
        {
        }
    }
}
