/*
 * Holds the options for filtering an asset's attribute list: the text, whether to match attribute
 * names or values, and how to match. Every property is assigned through SetProperty. The three
 * match flags are separate booleans that this class does not keep exclusive; FilterAttributes uses
 * the first true one in the order starts-with, contains, exact.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using PribeVio.Ignite;

    public class AttributeSearchCriteria : DomainEntity
    {
        private bool _isExactMathSearchType;
        private bool _isIncludeSearchType;
        /// <summary>
        /// Name filtering and starts-with matching default to true, the same two flags OnClear sets
        /// back to true. Setting IsNameFilter to false switches matching to attribute values.
        /// </summary>
        private bool _isNameFilter = true;
        private bool _isStartsWithSearchType = true;
        private string _searchText;

        public bool IsExactMathSearchType
        {
            get
            {
                return _isExactMathSearchType;
            }

            set
            {
                SetProperty(ref _isExactMathSearchType, value);
            }
        }

        public bool IsIncludeSearchType
        {
            get
            {
                return _isIncludeSearchType;
            }

            set
            {
                SetProperty(ref _isIncludeSearchType, value);
            }
        }

        public bool IsNameFilter
        {
            get
            {
                return _isNameFilter;
            }

            set
            {
                SetProperty(ref _isNameFilter, value);
            }
        }

        public bool IsStartsWithSearchType
        {
            get
            {
                return _isStartsWithSearchType;
            }

            set
            {
                SetProperty(ref _isStartsWithSearchType, value);
            }
        }

        public string SearchText
        {
            get
            {
                return _searchText;
            }

            set
            {
                SetProperty(ref _searchText, value);
            }
        }
    }
}
