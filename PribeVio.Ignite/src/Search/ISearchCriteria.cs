/*
 * Declares a search query over an aggregate-root domain entity: a list of property criteria items,
 * an optional expression filter and optional paging. Items is read-only, so criteria are added
 * through the AddItem overloads, which grow from a property and operation to one or two values, an
 * and/or condition and a flag to skip property validation.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;

namespace PribeVio.Ignite.Search
{
    public interface ISearchCriteria<T> where T : DomainEntity, IAggregateRoot
    {
        Expression<Func<T, bool>> AdvancedFilters { get; set; }

        IReadOnlyCollection<SearchCriteriaItem<T>> Items { get; }

        /// <summary>
        /// Page number and page size are nullable, so paging may be left unset.
        /// </summary>
        int? PageNumber { get; set; }

        int? PageSize { get; set; }

        void AddItem(SearchCriteriaItem<T> searchCriteriaItem);

        void AddItem(string propertyName, SearchCriteriaOperation operation);

        void AddItem(string propertyName, SearchCriteriaOperation operation, object value1);

        void AddItem(string propertyName, SearchCriteriaOperation operation, object value1, object value2);

        void AddItem(string propertyName, SearchCriteriaOperation operation, object value1, object value2,
            SearchCriteriaCondition condition);

        void AddItem(string propertyName, SearchCriteriaOperation operation, object value1, object value2,
            SearchCriteriaCondition condition, bool ignorePropertyValidation);
    }
}
