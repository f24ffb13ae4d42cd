/*
 * Builds one validated filter condition on a property of the entity type T. Every CreateNew
 * overload funnels into the seven-parameter one, which chains the private setters in this order.
 * First it resolves the property path to a type through JSON property names. Next it stores the
 * values, lowercasing strings unless provided casing is kept, and checks the operation against how
 * many values it needs. Last it sets the condition. JArray values are converted afterwards, and
 * invalid input raises InvalidSearchCriteriaException. SwapVisitor replaces one expression node
 * with another during a tree walk.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace PribeVio.Ignite.Search
{
    /// <summary>
    /// Serves the purpose of a visitor pattern which will
    /// actually let us swap the nodes
    /// http://msdn.microsoft.com/en-us/library/bb882521.aspx
    /// </summary>
    internal class SwapVisitor : ExpressionVisitor
    {
        private readonly Expression from, to;
        public SwapVisitor(Expression from, Expression to)
        {
            this.from = from;
            this.to = to;
        }

        public override Expression Visit(Expression node)
        {
            // Comparison is by reference, so only the exact `from` instance is replaced; the
            // replacement `to` is returned as is and not walked further.
            return node == from ? to : base.Visit(node);
        }
    }

    public partial class SearchCriteriaItem<T> : ISearchCriteriaItem where T : DomainEntity, IAggregateRoot
    {
        #region Public Properties
        [JsonProperty("condition")]
        public SearchCriteriaCondition Condition { get; internal set; }
        [JsonProperty("operation")]
        public SearchCriteriaOperation Operation { get; internal set; }
        [JsonProperty("propertyName")]
        public string PropertyName { get; internal set; }
        [JsonIgnore]
        public Type PropertyType { get; internal set; }
        private object _value1;
        [JsonProperty("value1")]
        public object Value1
        {
            get => _value1;
            // Strings are lowercased with the invariant culture, e.g. "ABC" is stored as "abc";
            // other values are stored unchanged.
            set => _value1 = value is string ? value.ToString().ToLowerInvariant() : value;
        }
        private object _value2;
        [JsonProperty("value2")]
        public object Value2
        {
            get => _value2;
            set => _value2 = value is string ? value.ToString().ToLowerInvariant() : value;
        }
        #endregion

        #region Constructors & Factory Methods
        /// <summary>
        /// Items can only be made through CreateNew, so the property name, values and operation are
        /// validated at construction.
        /// </summary>
        private SearchCriteriaItem()
        {
        }

        public static SearchCriteriaItem<T> CreateNew(string propertyName, SearchCriteriaOperation searchCriteriaOperation)
        {
            return CreateNew(propertyName, searchCriteriaOperation, null, null, SearchCriteriaCondition.And, false, false);
        }

        public static SearchCriteriaItem<T> CreateNew(string propertyName, SearchCriteriaOperation searchCriteriaOperation, SearchCriteriaCondition searchCriteriaCondition)
        {
            return CreateNew(propertyName, searchCriteriaOperation, null, null, searchCriteriaCondition, false, false);
        }

        public static SearchCriteriaItem<T> CreateNew(string propertyName, SearchCriteriaOperation searchCriteriaOperation, object value1)
        {
            return CreateNew(propertyName, searchCriteriaOperation, value1, null, SearchCriteriaCondition.And, false, false);
        }

        public static SearchCriteriaItem<T> CreateNew(string propertyName, SearchCriteriaOperation searchCriteriaOperation, object value1, SearchCriteriaCondition searchCriteriaCondition)
        {
            return CreateNew(propertyName, searchCriteriaOperation, value1, null, searchCriteriaCondition, false, false);
        }

        public static SearchCriteriaItem<T> CreateNew(string propertyName, SearchCriteriaOperation searchCriteriaOperation, object value1, object value2)
        {
            return CreateNew(propertyName, searchCriteriaOperation, value1, value2, SearchCriteriaCondition.And, false, false);
        }

        /// <summary>
        /// A four-argument call binds to the overload above, since C# prefers a candidate that
        /// needs no default arguments; this one is reached only when the bool is passed.
        /// </summary>
        public static SearchCriteriaItem<T> CreateNew(string propertyName, SearchCriteriaOperation searchCriteriaOperation, object value1, object value2, bool ignorePropertyValidation = false)
        {
            return CreateNew(propertyName, searchCriteriaOperation, value1, value2, SearchCriteriaCondition.And, false, ignorePropertyValidation);
        }

        public static SearchCriteriaItem<T> CreateNew(string propertyName, SearchCriteriaOperation searchCriteriaOperation, object value1, object value2, SearchCriteriaCondition searchCriteriaCondition, bool useProvidedCasing = false, bool ignorePropertyValidation = false)
        {
            // Values are set before the operation because SetSearchCriteriaOperation checks which
            // values are present.
            var newSearchCriteriaItem = new SearchCriteriaItem<T>()
            .SetPropertyName(propertyName, ignorePropertyValidation).SetValue1(value1).SetValue2(value2).SetSearchCriteriaOperation(searchCriteriaOperation)
            .SetSearchCriteriaCondition(searchCriteriaCondition);
            // SetValue1 has already lowercased a string. With useProvidedCasing, the raw value is
            // written back to the field, so "ABC" stays "ABC"; Value2 is lowercased either way.
            if (useProvidedCasing)
            {
                newSearchCriteriaItem._value1 = value1;
            }
            else
            {
                newSearchCriteriaItem.Value1 = value1;
            }
            // A JArray is not a string, so the setter left it intact; it is converted only after
            // validation has passed.
            if (newSearchCriteriaItem.Value1 is JArray)
            {
                newSearchCriteriaItem.Value1 = ConvertJArrayToArray(newSearchCriteriaItem.Value1);
            }
            if (newSearchCriteriaItem.Value2 is JArray)
            {
                newSearchCriteriaItem.Value2 = ConvertJArrayToArray(newSearchCriteriaItem.Value2);
            }

            return newSearchCriteriaItem;
        }
        #endregion

        #region Private Methods
        private Type GetPropertyType(string propertyFullName)
        {
            // E.g. "asset.number" becomes ["asset", "number"]; empty segments are dropped, so
            // "a..b" resolves like "a.b".
            string[] path = propertyFullName.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);

            var type = typeof(T);
            foreach (string propertyName in path)
            {
                // Stepping into the element type lets a path pass through an array property into a
                // property of its elements.
                if (type.IsArray)
                {
                    type = type.GetElementType();
                }
                // Matching uses the JsonProperty name, not the CLR property name, so a property
                // without that attribute never matches; if several match, the first is used.
                var properties = type.GetProperties().Where(x => x.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName == propertyName);
                if (properties == null || properties.Count() == 0) { throw new InvalidSearchCriteriaException("Property not found"); }
                type = properties.First().PropertyType;
            }
            return type;
        }

        private SearchCriteriaItem<T> SetPropertyName(string propertyName, bool ignorePropertyValidatetion = false)
        {
            if (string.IsNullOrEmpty(propertyName)) { throw new InvalidSearchCriteriaException("Property name should have a value."); }
            // Setting the same name again skips resolution. A new item has a null name, so the
            // first call always resolves it.
            if (propertyName != PropertyName)
            {
                // With validation ignored, no lookup happens and the type is recorded as object,
                // so any name is accepted.
                PropertyType = ignorePropertyValidatetion ? typeof(object) : GetPropertyType(propertyName);
                PropertyName = propertyName;
            }
            return this;
        }

        private SearchCriteriaItem<T> SetSearchCriteriaCondition(SearchCriteriaCondition searchCriteriaCondition)
        {
            if (Condition != searchCriteriaCondition) { Condition = searchCriteriaCondition; }
            return this;
        }

        private SearchCriteriaItem<T> SetSearchCriteriaOperation(SearchCriteriaOperation searchCriteriaOperation)
        {
            // None gets its own message here; otherwise the group lookup would reject it through
            // its default case.
            if (searchCriteriaOperation == SearchCriteriaOperation.None) { throw new InvalidSearchCriteriaException("Search criteria operation cannot be set to None."); }
            // When the requested operation equals the current one, no value check runs.
            if (searchCriteriaOperation != Operation)
            {
                var operationGroup = searchCriteriaOperation.GetSearchCriteriaOperationGroup();
                switch (operationGroup)
                {
                    case SearchCriteriaOperationGroup.FirstValueRequired:
                        if (Value1 == null) { throw new InvalidSearchCriteriaException("Value1 must be set on the current search criteria."); }
                        break;
                    case SearchCriteriaOperationGroup.OneValueRequired:
                        // For Between, an item with only Value2 set passes.
                        if (Value1 == null && Value2 == null) { throw new InvalidSearchCriteriaException("Value1 or Value1 must be set on the current search criteria."); }
                        break;
                    case SearchCriteriaOperationGroup.TwoValuesRequired:
                        if (Value1 == null || Value2 == null) { throw new InvalidSearchCriteriaException("Value1 and Value2 must be set on the current search criteria."); }
                        break;
                    case SearchCriteriaOperationGroup.NoValuesRequired:
                        // E.g. IsNull with Value1 set throws, since these operations take no
                        // values.
                        if (Value1 != null || Value2 != null) { throw new InvalidSearchCriteriaException("No values can be set on the current search criteria."); }
                        break;
                }
                Operation = searchCriteriaOperation;
            }
            return this;
        }

        private SearchCriteriaItem<T> SetValue1(object value1)
        {
            // The comparison is by reference. A new item holds null, so any non-null value goes
            // through the lowercasing setter.
            if (Value1 != value1) { Value1 = value1; }
            return this;
        }

        private SearchCriteriaItem<T> SetValue2(object value2)
        {
            if (Value2 != value2) { Value2 = value2; }
            return this;
        }
        #endregion        
    }
}
