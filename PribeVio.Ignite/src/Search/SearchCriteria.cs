#region Using Statements

// Framework Using Statements 
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
#endregion

namespace PribeVio.Ignite.Search
{
    /// <summary>
    /// Represents one single 'Where' clause that is parameterized by fieldName 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SearchCriteria<T> : ISearchCriteria<T> where T: DomainEntity, IAggregateRoot
    {
        #region Private Members

        /// <summary>
        /// The collection that stores all the search criteria items
        /// </summary>
        private readonly List<SearchCriteriaItem<T>> _items;
        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SearchCriteria()
        {
            // Initialize the collection
            _items = new List<SearchCriteriaItem<T>>();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The advanced expression to be used as the WHERE clause
        /// </summary>
        [JsonIgnore]
        public Expression<Func<T, bool>> AdvancedFilters { get; set; }

        /// <summary>
        /// Search Criteria Items
        /// </summary>
        [JsonProperty("searchCriteriaItems")]
        public IReadOnlyCollection<SearchCriteriaItem<T>> Items => _items;

        /// <summary>
        /// Page Number Being Requested.
        /// </summary>
        [JsonProperty("pageNumber")]
        public int? PageNumber { get; set; }

        /// <summary>
        /// Page Size
        /// </summary>
        [JsonProperty("pageSize")]
        public int? PageSize { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Create a new instance of the search criteria.
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static SearchCriteria<T> CreateNew(params SearchCriteriaItem<T>[] items)
        {
            // Create a new instance and assign the items
            SearchCriteria<T> myNewCriteria = new SearchCriteria<T>().SetSearchCriteriaItems(items);
            // The new instance has PageNumber, PageSize and AdvancedFilters left null. Only the
            // items are set.
            return myNewCriteria;
        }

        /// <summary>
        /// Adds an item that needs no value (IsNull, IsNotEmpty, ...), joined with And.
        /// </summary>
        public void AddItem(string propertyName, SearchCriteriaOperation operation)
        {
            AddItem(propertyName, operation, null, null, SearchCriteriaCondition.And);
        }

        /// <summary>
        /// Adds an item with one value, joined with And.
        /// </summary>
        public void AddItem(string propertyName, SearchCriteriaOperation operation, object value1)
        {
            AddItem(propertyName, operation, value1, null, SearchCriteriaCondition.And);
        }

        /// <summary>
        /// Adds an item with two values (the bounds of Between), joined with And.
        /// </summary>
        public void AddItem(string propertyName, SearchCriteriaOperation operation, object value1, object value2)
        {
            AddItem(propertyName, operation, value1, value2, SearchCriteriaCondition.And);
        }

        /// <summary>
        /// Adds an item to the collection
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="operation"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public void AddItem(string propertyName, SearchCriteriaOperation operation, object value1, object value2,
            SearchCriteriaCondition condition)
        {
            // This is the same as the six-argument overload with ignorePropertyValidation passed
            // as false. Both overloads pass the same literal false for the preceding flag.
            SearchCriteriaItem<T> myItem = SearchCriteriaItem<T>.CreateNew(propertyName, operation, value1, value2, condition, false, false);
            // Items keep the order in which they were added. Duplicate property names are not
            // checked, so each call appends another condition.
            _items.Add(myItem);
        }

        /// <summary>
        /// Adds an item to the collection
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="operation"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="condition"></param>
        /// <param name="ignorePropertyValidation"></param>
        /// <returns></returns>
        public void AddItem(string propertyName, SearchCriteriaOperation operation, object value1, object value2,
            SearchCriteriaCondition condition, bool ignorePropertyValidation)
        {
            // Create a new search criteria item.
            SearchCriteriaItem<T> myNewItem = SearchCriteriaItem<T>.CreateNew(
                propertyName,
                operation,
                value1, value2, condition,
                false,
                ignorePropertyValidation);

            // Add the item to the collection
            _items.Add(myNewItem);
        }

        /// <summary>
        /// Add Item to search criteria.
        /// </summary>
        /// <param name="searchCriteriaItem"></param>
        public void AddItem(SearchCriteriaItem<T> searchCriteriaItem)
        {
            // Validate search criteria item.
            if (searchCriteriaItem == null)
            {
                // This overload rejects a null item. The property-based overloads always build a
                // new item, so through AddItem the collection never gains a null entry.
                throw new InvalidSearchCriteriaException("Search Criteria Item cannot be null.");
            }

            // The same item instance can be added more than once. Items exposes the live list as
            // read-only, so callers see every addition.
            _items.Add(searchCriteriaItem);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the search criteria items
        /// </summary>
        /// <param name="items">The items to set</param>
        /// <returns>SearchCriteria</returns>
        private SearchCriteria<T> SetSearchCriteriaItems(SearchCriteriaItem<T>[] items)
        {
            // Validate the items
            if (items == null)
            {
                // A null array reaches here only when a caller passes null explicitly. Calling
                // CreateNew() with no arguments gives an empty array, so an empty criteria object
                // is allowed.
                throw new InvalidSearchCriteriaException("Search criteria items cannot be null.");
            }

            // Add the items
            _items.AddRange(items);

            // Return the instance
            return this;
        }
        #endregion
    }
}
