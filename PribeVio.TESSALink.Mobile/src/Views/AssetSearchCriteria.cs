namespace PribeVio.TESSALink.Mobile.Views
{
    using System.Linq;
    using PribeVio.Ignite;
    using Xamarin.Essentials;

    /// <summary>
    /// Represents the assset search criteria bound to the view.
    /// </summary>
    public class AssetSearchCriteria : DomainEntity
    {
        private AssetFilterOption _assetFilterOption;

        private AssetSearchOption _assetSearchOption;

        private string _barcode;

        private bool _isExactMatchSearchType;

        private bool _isIncludeSearchType;

        private bool _isSearchByPinned;

        /// <summary>
        /// Starts With is the default match, so SearchTypeText starts as "Starts With" to agree
        /// with it.
        /// </summary>
        private bool _isStartsWithSearchType = true;

        private bool _isTimeFrame30Days;

        private bool _isTimeFrame6Months;

        /// <summary>
        /// Everything is the default time frame, and _searchTimeframeText starts as "Everything" to
        /// match.
        /// </summary>
        private bool _isTimeFrameEverything = true;

        private string[] _rfids;

        private string _searchText;

        private string _searchTimeframeText = "Everything";

        /// <summary>
        /// Initializes an instance of the <see cref="AssetSearchCriteria"/> class.
        /// </summary>
        public AssetSearchCriteria()
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="AssetSearchCriteria"/> class.
        /// </summary>
        /// <param name="searchCriteria">The search criteria from which to copy values.</param>
        public AssetSearchCriteria(AssetSearchCriteria searchCriteria)
        {
            // Each property goes through its setter, so the display texts are rebuilt from the
            // copied flags rather than copied directly.
            AssetFilterOption = searchCriteria.AssetFilterOption;
            AssetSearchOption = searchCriteria.AssetSearchOption;
            Barcode = searchCriteria.Barcode;
            IsExactMatchSearchType = searchCriteria.IsExactMatchSearchType;
            IsIncludeSearchType = searchCriteria.IsIncludeSearchType;
            IsSearchByPinned = searchCriteria.IsSearchByPinned;
            // If the source has more than one match flag set, the one copied last wins the
            // SearchTypeText; here that order is Exact Match, Include, Starts With.
            IsStartsWithSearchType = searchCriteria.IsStartsWithSearchType;
            IsTimeFrame30Days = searchCriteria.IsTimeFrame30Days;
            IsTimeFrame6Months = searchCriteria.IsTimeFrame6Months;
            // The time frame flags are copied in the order 30 Days, 6 Months, Everything, so with
            // several set the text ends as "Everything".
            IsTimeFrameEverything = searchCriteria.IsTimeFrameEverything;
            // The array reference is shared, not duplicated, so both criteria see the same tag
            // array.
            Rfids = searchCriteria.Rfids;
            SearchText = searchCriteria.SearchText;
        }

        /// <summary>
        /// Gets or sets the asset filter.
        /// </summary>
        public AssetFilterOption AssetFilterOption
        {
            get { return _assetFilterOption; }
            set { SetProperty(ref _assetFilterOption, value); }
        }

        /// <summary>
        /// Gets or sets the asset search option.
        /// </summary>
        public AssetSearchOption AssetSearchOption
        {
            get { return _assetSearchOption; }
            set { SetProperty(ref _assetSearchOption, value); }
        }

        /// <summary>
        /// Gets or sets the barcode.
        /// </summary>
        public string Barcode
        {
            get { return _barcode; }
            set { SetProperty(ref _barcode, value); }
        }

        /// <summary>
        /// Gets or sets the flag indicating whether the search criteria should be exact match with the search entry text.
        /// </summary>
        public bool IsExactMatchSearchType
        {
            get
            {
                return _isExactMatchSearchType;
            }
            set
            {
                SetProperty(ref _isExactMatchSearchType, value);

                // Setting the flag to false leaves SearchTypeText unchanged; only the flag that
                // was turned on updates the text.
                if (value)
                    SearchTypeText = "Exact Match";
            }
        }

        /// <summary>
        /// Gets or sets the flag indicating whether the search criteria should include the search entry text.
        /// </summary>
        public bool IsIncludeSearchType
        {
            get
            {
                return _isIncludeSearchType;
            }
            set
            {
                SetProperty(ref _isIncludeSearchType, value);

                if (value)
                    SearchTypeText = "Include";
            }
        }

        /// <summary>
        /// Gets or sets the flag indicating whether the user is searching by pinned asset.
        /// </summary>
        public bool IsSearchByPinned
        {
            get { return _isSearchByPinned; }
            set { SetProperty(ref _isSearchByPinned, value); }
        }

        /// <summary>
        /// Gets or sets the flag indicating whether the search criteria is for special filters.
        /// </summary>
        public bool IsSearchingByPriority { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating whether the search criteria should start with the search entry text.
        /// </summary>
        public bool IsStartsWithSearchType
        {
            get
            {
                return _isStartsWithSearchType;
            }
            set
            {
                SetProperty(ref _isStartsWithSearchType, value);

                if (value)
                    SearchTypeText = "Starts With";
            }
        }

        /// <summary>
        /// Gets/sets the flag indicating whether the search should filter assets updated within the last 30 days of the record update.
        /// </summary>
        public bool IsTimeFrame30Days
        {
            get { return _isTimeFrame30Days; }
            set
            {
                SetProperty(ref _isTimeFrame30Days, value);

                // Clearing this flag leaves the time frame text as it was; callers clear the other
                // flags themselves.
                if (value)
                    SearchTimeframeText = "30 Days";
            }
        }

        /// <summary>
        /// Gets/sets the flag indicating whether the search should filter assets updated within the last 6 months of the record update.
        /// </summary>
        public bool IsTimeFrame6Months
        {
            get { return _isTimeFrame6Months; }
            set
            {
                SetProperty(ref _isTimeFrame6Months, value);

                if (value)
                    SearchTimeframeText = "6 Months";
            }
        }

        /// <summary>
        /// Gets/sets the flag indicating whether the search should include assets updated at any point in time.
        /// </summary>
        public bool IsTimeFrameEverything
        {
            get { return _isTimeFrameEverything; }
            set
            {
                SetProperty(ref _isTimeFrameEverything, value);

                if (value)
                    SearchTimeframeText = "Everything";
            }
        }

        /// <summary>
        /// Gets or sets the rfids.
        /// </summary>
        public string[] Rfids
        {
            get { return _rfids; }
            set { SetProperty(ref _rfids, value); }
        }

        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value); }
        }

        /// <summary>
        /// Gets the formatted search criteria text.
        /// </summary>
        public string SearchTimeframeText
        {
            get { return _searchTimeframeText; }
            // The setter is private because the text follows the time frame flags and is only
            // written by their setters.
            private set { SetProperty(ref _searchTimeframeText, value); }
        }

        /// <summary>
        /// Gets the formatted search criteria text.
        /// </summary>
        public string SearchTypeText
        {
            get { return _searchTypeText; }
            // The setter is private because the text follows the match flags and is only written
            // by their setters.
            private set { SetProperty(ref _searchTypeText, value); }
        }

        private string _searchTypeText = "Starts With";

        /// <summary>
        /// Clears out the search criteria.
        /// </summary>
        public void Clear()
        {
            AssetFilterOption = AssetFilterOption.Any;
            AssetSearchOption = AssetSearchOption.Any;

            // The default is set to true first and the others to false after, so the texts end as
            // "Starts With" and "Everything".
            IsStartsWithSearchType = true;
            IsExactMatchSearchType = false;
            IsIncludeSearchType = false;

            IsSearchByPinned = false;

            IsTimeFrameEverything = true;
            IsTimeFrame30Days = false;
            IsTimeFrame6Months = false;

            Barcode = string.Empty;
            // An empty array, not null, so after a clear the tag list can be enumerated without a
            // null check.
            Rfids = new string[0];

            SearchText = string.Empty;
        }
    }

}
