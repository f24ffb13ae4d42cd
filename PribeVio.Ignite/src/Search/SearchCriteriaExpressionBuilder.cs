/*
 * Turns a list of search criteria items into one Expression<Func<T, bool>> over a single
 * parameter, optionally joined with a caller-supplied lambda. Callers fill SearchCriteria through
 * the fluent Add methods and then call Build, which runs each item through CreateExpression and
 * chains the results with AndAlso or OrElse. CreateExpression resolves the dotted property path
 * twice: once as a member access chain and once as a PropertyInfo found by JSON name. It converts
 * the item's values into typed constants and hands them to GetSafeStringExpression. That method
 * adds trimming, lowercasing and null guards for string members, then calls the operation factory
 * from the dictionary built by the constructor, which in turn uses Between, Contains, In, NotIn
 * and the other helpers.
 */
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace PribeVio.Ignite.Search
{
    /// <summary>
    /// Provides mechanisms to dynamically generate a <see cref="System.Linq.Expressions.Expression"/> based on an <see cref="ISearchCriteria{T}"/> object.
    /// </summary>
    /// <typeparam name="T">Domain object for which the lambda expression will be created (must derive from <see cref="DomainEntity"/>).</typeparam>
    public class SearchCriteriaExpressionBuilder<T> where T : DomainEntity, IAggregateRoot
    {
        /// <summary>
        /// Maps each supported operation to a factory taking the member expression and two
        /// constants. CreateExpression checks this dictionary before using it, so an operation
        /// missing here is rejected with InvalidSearchCriteriaException.
        /// </summary>
        private readonly Dictionary<SearchCriteriaOperation, Func<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>> _operationExpressionMapping;
        /// <summary>
        /// Handle for string.Contains(string), used for substring tests; Expression.Call needs a
        /// string-typed argument, so a non-string constant makes the call factory throw.
        /// </summary>
        private readonly MethodInfo _stringContainsMethod = typeof(string).GetMethod("Contains", new[] { typeof(string) });
        /// <summary>
        /// A static method, so the whitespace entries call it with the member as the only argument
        /// and no instance.
        /// </summary>
        private readonly MethodInfo _stringIsNullOrWhiteSpaceMethod = typeof(string).GetMethod("IsNullOrWhiteSpace", new[] { typeof(string) });
        private readonly MethodInfo _stringEndsWithMethod = typeof(string).GetMethod("EndsWith", new[] { typeof(string) });
        private readonly MethodInfo _stringStartsWithMethod = typeof(string).GetMethod("StartsWith", new[] { typeof(string) });
        /// <summary>
        /// This is the parameterless ToLower, which lowercases with the current culture, while the
        /// value side is lowered with ToLowerInvariant in CreateExpression.
        /// </summary>
        private readonly MethodInfo _toLowerMethod = typeof(string).GetMethod("ToLower", new Type[0]);
        /// <summary>
        /// Paired with _toLowerMethod to build member.Trim().ToLower(), so surrounding whitespace
        /// in stored values does not affect string comparisons.
        /// </summary>
        private readonly MethodInfo _trimMethod = typeof(string).GetMethod("Trim", new Type[0]);
        /// <summary>
        /// Initializes a new instance of <see cref="SearchCriteriaExpressionBuilder{T}"/>;
        /// </summary>
        public SearchCriteriaExpressionBuilder()
        {
            // Every factory receives (member, constant1, constant2), but only Between reads
            // constant2. The null, empty and whitespace checks ignore both constants and compare
            // against their own Constant(null) or Constant(string.Empty). On a string member that
            // GetSafeStringExpression has trimmed, IsEmpty treats a value of only spaces as empty,
            // while null is not empty.
            _operationExpressionMapping = new Dictionary<SearchCriteriaOperation, Func<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>>
            {
                { SearchCriteriaOperation.Between, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => Between(member, constant1, constant2) },
                { SearchCriteriaOperation.Contains, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => Contains(member, constant1) },
                { SearchCriteriaOperation.EndsWith, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => EndsWith(member, constant1) },
                { SearchCriteriaOperation.Equal, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => System.Linq.Expressions.Expression.Equal(member, constant1) },
                { SearchCriteriaOperation.GreaterThan, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => System.Linq.Expressions.Expression.GreaterThan(member, constant1) },
                { SearchCriteriaOperation.GreaterThanOrEqual, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => System.Linq.Expressions.Expression.GreaterThanOrEqual(member, constant1) },
                { SearchCriteriaOperation.LessThan, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => System.Linq.Expressions.Expression.LessThan(member, constant1) },
                { SearchCriteriaOperation.LessThanOrEqual, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => System.Linq.Expressions.Expression.LessThanOrEqual(member, constant1) },
                { SearchCriteriaOperation.NotEqual, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => System.Linq.Expressions.Expression.NotEqual(member, constant1) },
                { SearchCriteriaOperation.StartsWith, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => StartsWith(member, constant1) },
                { SearchCriteriaOperation.In, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => In(member, constant1) },
                { SearchCriteriaOperation.NotIn, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => NotIn(member, constant1) },
                { SearchCriteriaOperation.IsEmpty, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => System.Linq.Expressions.Expression.Equal(member, System.Linq.Expressions.Expression.Constant(string.Empty))},
                { SearchCriteriaOperation.IsNotEmpty, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => System.Linq.Expressions.Expression.NotEqual(member, System.Linq.Expressions.Expression.Constant(string.Empty))},
                { SearchCriteriaOperation.IsNotNull, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => System.Linq.Expressions.Expression.NotEqual(member, System.Linq.Expressions.Expression.Constant(null))},
                { SearchCriteriaOperation.IsNull, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => System.Linq.Expressions.Expression.Equal(member, System.Linq.Expressions.Expression.Constant(null))},
                { SearchCriteriaOperation.IsNullOrWhiteSpace, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => System.Linq.Expressions.Expression.Call(_stringIsNullOrWhiteSpaceMethod, member)},
                { SearchCriteriaOperation.IsNotNullNorWhiteSpace, (System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2) => System.Linq.Expressions.Expression.Not(System.Linq.Expressions.Expression.Call(_stringIsNullOrWhiteSpaceMethod, member))}
            };

            // Starts with an empty criteria object, so the Add methods and Build work straight
            // after construction; only this constructor assigns the property.
            this.SearchCriteria = new SearchCriteria<T>();
        }
        /// <summary>
        /// Gets the search criteria used by this builder.
        /// </summary>
        public ISearchCriteria<T> SearchCriteria { get; private set; }
        /// <summary>
        /// Appends a lambda expression to the search criteria.
        /// </summary>
        /// <param name="advancedFilters">Lambda expression to be added with an AND condition.</param>
        /// <returns>The expression builder with the new expression.</returns>
        public SearchCriteriaExpressionBuilder<T> AddAdvanceFilters(System.Linq.Expressions.Expression<Func<T, bool>> advancedFilters)
        {
            // The filter is assigned, not combined: a second call replaces the earlier lambda.
            // Build joins whatever lambda is stored here to the criteria with AndAlso.
            this.SearchCriteria.AdvancedFilters = advancedFilters;
            return this;
        }
        /// <summary>
        /// Appends a range of criteria items to the current search criteria collection.
        /// </summary>
        /// <param name="searchCriteria">Search criteria from which to append items.</param>
        /// <returns>The expression builder with the appended search criteria.</returns>
        public SearchCriteriaExpressionBuilder<T> AddSearchCriteria(ISearchCriteria<T> searchCriteria)
        {
            // A null argument is ignored and the builder is returned unchanged.
            if (searchCriteria != null)
            {
                foreach (SearchCriteriaItem<T> item in searchCriteria.Items)
                {
                    if (item.Value1 != null && item.Value1 is string)
                    {
                        // Each single backslash in a string value is doubled, so the text C:\temp
                        // becomes C:\\temp. The value is rewritten on the item itself before it is
                        // added, and non-string values are left alone.
                        item.Value1 = (item.Value1 as string).Replace("\\", "\\\\");
                    }

                    if (item.Value2 != null && item.Value2 is string)
                    {
                        item.Value2 = (item.Value2 as string).Replace("\\", "\\\\");
                    }

                    // Items go straight to SearchCriteria.AddItem rather than through
                    // AddSearchCriteriaItem, so that method's null check does not run here.
                    this.SearchCriteria.AddItem(item);
                }

                // Paging values are copied only when set, so a null PageNumber or PageSize in the
                // incoming criteria keeps this builder's current value.
                if (searchCriteria.PageNumber != null)
                    this.SearchCriteria.PageNumber = searchCriteria.PageNumber;

                if (searchCriteria.PageSize != null)
                    this.SearchCriteria.PageSize = searchCriteria.PageSize;
            }

            return this;
        }
        /// <summary>
        /// Links an item to the search criteria in global <see cref="SearchCriteriaCondition.And"/> mode.
        /// </summary>
        /// <param name="searchCriteriaItem">Item to add to the search criteria.</param>
        /// <returns>The expression builder with the new search criteria item.</returns>
        public SearchCriteriaExpressionBuilder<T> AddSearchCriteriaItem(SearchCriteriaItem<T> searchCriteriaItem) 
        {
            // Both checks throw InvalidSearchCriteriaException. This method checks only for null;
            // property names, operations and values are resolved later, in Build.
            if (this.SearchCriteria == null)
            {
                throw new InvalidSearchCriteriaException("Search Criteria must be set before adding items.");
            }
            else if (searchCriteriaItem == null)
            {
                throw new InvalidSearchCriteriaException("Search Criteria Item cannot be null.");
            }

            this.SearchCriteria.AddItem(searchCriteriaItem);
            return this;
        }
        /// <summary>
        /// Adds a <see cref="SearchCriteriaItem{T}"/> to the existing search criteria.
        /// </summary>
        /// <param name="propertyName">Property from T to which the expression applies.</param>
        /// <param name="searchCriteriaOperation">Search criteria operation to be performed.</param>
        /// <returns>The expression builder with the new search criteria item.</returns>
        public SearchCriteriaExpressionBuilder<T> AddSearchCriteriaItem(string propertyName, SearchCriteriaOperation searchCriteriaOperation)
                    => AddSearchCriteriaItem(propertyName, searchCriteriaOperation, null, null, SearchCriteriaCondition.And);
        /// <summary>
        /// Adds a <see cref="SearchCriteriaItem{T}"/> to the existing search criteria.
        /// </summary>
        /// <param name="propertyName">Property from T to which the expression applies.</param>
        /// <param name="searchCriteriaOperation">Search criteria operation to be performed.</param>
        /// <param name="searchCriteriaCondition">Condition to be applied with the next criteria item.</param>
        /// <returns>The expression builder with the new search criteria item.</returns>
        public SearchCriteriaExpressionBuilder<T> AddSearchCriteriaItem(string propertyName, SearchCriteriaOperation searchCriteriaOperation, SearchCriteriaCondition searchCriteriaCondition)
                    => AddSearchCriteriaItem(propertyName, searchCriteriaOperation, null, null, searchCriteriaCondition);
        /// <summary>
        /// Adds a <see cref="SearchCriteriaItem{T}"/> to the existing search criteria.
        /// </summary>
        /// <param name="propertyName">Property from T to which the expression applies.</param>
        /// <param name="searchCriteriaOperation">Search criteria operation to be performed.</param>
        /// <param name="value1">Value to be compared with the property in the lambda expression.</param>
        /// <returns>The expression builder with the new search criteria item.</returns>
        public SearchCriteriaExpressionBuilder<T> AddSearchCriteriaItem(string propertyName, SearchCriteriaOperation searchCriteriaOperation, object value1)
                    => AddSearchCriteriaItem(propertyName, searchCriteriaOperation, value1, null, SearchCriteriaCondition.And);
        /// <summary>
        /// Adds a <see cref="SearchCriteriaItem{T}"/> to the existing search criteria.
        /// </summary>
        /// <param name="propertyName">Property from T to which the expression applies.</param>
        /// <param name="searchCriteriaOperation">Search criteria operation to be performed.</param>
        /// <param name="value1">Value to be compared with the property in the lambda expression.</param>
        /// <param name="searchCriteriaCondition">Condition to be applied with the next criteria item.</param>
        /// <returns>The expression builder with the new search criteria item.</returns>
        public SearchCriteriaExpressionBuilder<T> AddSearchCriteriaItem(string propertyName, SearchCriteriaOperation searchCriteriaOperation, object value1, SearchCriteriaCondition searchCriteriaCondition)
                    => AddSearchCriteriaItem(propertyName, searchCriteriaOperation, value1, null, searchCriteriaCondition);
        /// <summary>
        /// Adds a <see cref="SearchCriteriaItem{T}"/> to the existing search criteria.
        /// </summary>
        /// <param name="propertyName">Property from T to which the expression applies.</param>
        /// <param name="searchCriteriaOperation">Search criteria operation to be performed.</param>
        /// <param name="value1">Value to be compared with the property in the lambda expression.</param>
        /// <param name="value2">Second value to be compared in case of a between expression.</param>
        /// <returns>The expression builder with the new search criteria item.</returns>
        public SearchCriteriaExpressionBuilder<T> AddSearchCriteriaItem(string propertyName, SearchCriteriaOperation searchCriteriaOperation, object value1, object value2)
            => AddSearchCriteriaItem(propertyName, searchCriteriaOperation, value1, value2, SearchCriteriaCondition.And);
        /// <summary>
        /// Adds a <see cref="SearchCriteriaItem{T}"/> to the existing search criteria.
        /// </summary>
        /// <param name="propertyName">Property from T to which the expression applies.</param>
        /// <param name="searchCriteriaOperation">Search criteria operation to be performed.</param>
        /// <param name="value1">Value to be compared with the property in the lambda expression.</param>
        /// <param name="value2">Second value to be compared in case of a between expression.</param>
        /// <param name="searchCriteriaCondition">Condition to be applied with the next criteria item.</param>
        /// <returns>The expression builder with the new search criteria item.</returns>
        public SearchCriteriaExpressionBuilder<T> AddSearchCriteriaItem(string propertyName, SearchCriteriaOperation searchCriteriaOperation, object value1, object value2, SearchCriteriaCondition searchCriteriaCondition)
        { 
            // Every shorter overload funnels here with null values and SearchCriteriaCondition.And
            // filled in. The new item then passes through the null-checking overload.
            SearchCriteriaItem<T> criteriaItem = SearchCriteriaItem<T>.CreateNew(propertyName, searchCriteriaOperation, value1, value2, searchCriteriaCondition, false, false);
            return AddSearchCriteriaItem(criteriaItem);
        }
        /// <summary>
        /// Generates a lambda expression based on the search criteria object.
        /// </summary>
        /// <returns>The lambda expression generated from the search criteria object.</returns>
        /// <exception cref="InvalidSearchCriteriaException">Thrown when the Search Criteria Object is not set before attempting to build the expression.</exception>
        public System.Linq.Expressions.Expression<Func<T, bool>> Build()
        {
            if (this.SearchCriteria == null)
            {
                throw new InvalidSearchCriteriaException("Search Criteria must be set before building expression.");
            }

            System.Linq.Expressions.Expression expression = null;
            // One parameter named x is shared by every item's expression, so the combined body can
            // be wrapped in a lambda over just this parameter.
            System.Linq.Expressions.ParameterExpression parameterExpression = System.Linq.Expressions.Expression.Parameter(typeof(T), ("x"));
            SearchCriteriaCondition previousCondition = SearchCriteriaCondition.And;

            // Items are folded from last to first, and each item's Condition joins the accumulated
            // expression to the item processed after it. For items A, B, C with conditions Or,
            // And, Or, the result is (C || B) && A: C's Or joins C and B, B's And joins that to A,
            // and A's own Condition is never read.
            foreach (SearchCriteriaItem<T> searchCriteriaItem in this.SearchCriteria.Items.Reverse())
            {
                System.Linq.Expressions.Expression itemExpression = CreateExpression(parameterExpression, searchCriteriaItem);
                // CreateExpression returns null only for an enum member whose value is an empty
                // string, and such an item is dropped. Because previousCondition is not updated
                // for it, the next item is joined with the condition of the last item actually
                // used.
                if (itemExpression == null) continue;
                expression = expression == null ? itemExpression : CombineExpressions(expression, itemExpression, previousCondition);
                previousCondition = searchCriteriaItem.Condition;
            }

            // With no usable items, the body falls back to an IsNotNull test on the path "type". T
            // therefore needs a property that resolves under that name both as a member and by
            // JsonProperty name, or CreateExpression throws.
            if (expression == null) expression = CreateExpression(parameterExpression, SearchCriteriaItem<T>.CreateNew("type", SearchCriteriaOperation.IsNotNull));

            // The built body still refers to the builder's own parameter, so SwapVisitor is given
            // that parameter and the filter's first parameter before the bodies are joined. The
            // lambda is declared over the filter's parameters, and both halves of the AndAlso must
            // refer to that parameter for the lambda to be valid.
            if (this.SearchCriteria.AdvancedFilters != null)
            {
                return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(
                new SwapVisitor(parameterExpression, this.SearchCriteria.AdvancedFilters.Parameters[0]).Visit(expression), this.SearchCriteria.AdvancedFilters.Body), this.SearchCriteria.AdvancedFilters.Parameters);
            }
            else
                return Expression.Lambda<Func<T, bool>>(expression, parameterExpression);
        }
        /// <summary>
        /// Builds an inclusive range test, member &gt;= constant1 &amp;&amp; member &lt;=
        /// constant2. When one bound's constant holds null, only the other side is returned: for
        /// example, Value1 = null and Value2 = 10m on a decimal? member give member &lt;= 10.
        /// </summary>
        private System.Linq.Expressions.Expression Between(System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2)
        {
            // A string constant for either bound throws, so ranges apply to numbers, dates and
            // other types that define ordering operators.
            if (constant1.Type == typeof(string) || constant2.Type == typeof(string))
            {
                throw new InvalidSearchCriteriaException("Unsupported type for Between operator.");
            }

            // Both comparisons are built before the null checks, so a null bound must already be
            // typed to the member's nullable type, as CreateExpression does for DateTime? and
            // decimal?. An untyped null constant makes the comparison factory throw here.
            var greaterThanOrEqual = _operationExpressionMapping[SearchCriteriaOperation.GreaterThanOrEqual](member, constant1, null);
            var lessThanOrEqual = _operationExpressionMapping[SearchCriteriaOperation.LessThanOrEqual](member, constant2, null);

            if ((constant1 as ConstantExpression)?.Value is null)
            {
                return lessThanOrEqual;
            }
            else if ((constant2 as ConstantExpression)?.Value is null)
            {
                return greaterThanOrEqual;
            }
            else
            {
                return CombineExpressions(greaterThanOrEqual, lessThanOrEqual, SearchCriteriaCondition.And);
            }
        }
        /// <summary>
        /// Only SearchCriteriaCondition.And yields AndAlso, and every other condition value yields
        /// OrElse. Both short-circuit, so in memory the left operand, which in Build is the
        /// expression accumulated from later items, is evaluated first.
        /// </summary>
        private System.Linq.Expressions.Expression CombineExpressions(System.Linq.Expressions.Expression expression1, System.Linq.Expressions.Expression expression2, SearchCriteriaCondition condition)
                   => condition == SearchCriteriaCondition.And 
                            ? Expression.AndAlso(expression1, expression2) 
                            : Expression.OrElse(expression1, expression2);

        /// <summary>
        /// Produces one of two tests. A generic IList value, such as List&lt;string&gt;, gives a
        /// membership test list.Contains(member); any other value gives substring matching through
        /// string.Contains on the member.
        /// </summary>
        private System.Linq.Expressions.Expression Contains(System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression expression)
        {
            MethodCallExpression methodCall = null;

            // Arrays implement IList but are not generic types, so a string[] value skips this
            // branch. The list's element type must equal the member's type for Expression.Call to
            // accept member as the argument.
            if (expression is ConstantExpression constantExpresion 
                && constantExpresion.Value is IList 
                && constantExpresion.Value.GetType().IsGenericType)
            {

                // List elements are not lowercased by CreateExpression, while a string member is
                // still trimmed and lowercased by GetSafeStringExpression, so list entries must be
                // lowercase to match.
                Type listType = constantExpresion.Value.GetType();

                // Extract the list generic parameter type.
                MethodInfo method = listType.GetMethod("Contains", new[] { listType.GetGenericArguments()[0] });

                // The list instance is the call target and the member is the argument, the reverse
                // of the roles used for substring matching below.
                methodCall = System.Linq.Expressions.Expression.Call(constantExpresion, method, member);
            }

            // A string member arriving through GetSafeStringExpression is already trimmed and
            // lowercased, and the value is lowercased too, so the value "Abc" matches a stored "
            // xABCy " via "xabcy".Contains("abc").
            return methodCall ?? System.Linq.Expressions.Expression.Call(member, _stringContainsMethod, expression);
        }

        /// <summary>
        /// Turns one criteria item into a predicate body over the shared parameter. The property
        /// path becomes a member chain, the item's values become constants typed by the member's
        /// type, and the result comes from GetSafeStringExpression. It returns null only for an
        /// enum member with an empty string value.
        /// </summary>
        private System.Linq.Expressions.Expression CreateExpression(ParameterExpression parameterExpression, ISearchCriteriaItem searchCriteriaItem)
        {
            // A JArray value is converted to string[] and written back to the item, so a later
            // Build call finds a string[] already.
            if (searchCriteriaItem.Value1 != null && searchCriteriaItem.Value1.GetType() == typeof(JArray))
            {
                (searchCriteriaItem as SearchCriteriaItem<T>).Value1 = JsonConvert.DeserializeObject<string[]>(searchCriteriaItem.Value1.ToString());
            }

            // The path is resolved twice. GetMemberExpression uses CLR property names to build the
            // access chain, while GetProperty matches each segment against JsonProperty names, so
            // a path must satisfy both or one of them throws.
            System.Linq.Expressions.Expression member = GetMemberExpression(parameterExpression, searchCriteriaItem.PropertyName);
            PropertyInfo property = GetProperty(searchCriteriaItem.PropertyName, parameterExpression.Type);
            bool isReferencedProperty = false;

            // A last path segment marked ReferencedDomainEntityAttribute bypasses the trimming,
            // lowercasing and null guard in GetSafeStringExpression.
            if (property != null && property.GetCustomAttribute(typeof(ReferencedDomainEntityAttribute)) != null)
            {
                isReferencedProperty = true;
            }

            // constant2 stays null in the enum array branch, which is harmless because only
            // Between reads it.
            System.Linq.Expressions.Expression constant1 = null;
            System.Linq.Expressions.Expression constant2 = null;

            // BaseType is Enum only for a non-nullable enum type. A nullable enum member has
            // ValueType as its base and falls through to the final else branch.
            if (member.Type.BaseType == typeof(Enum))
            {
                // Value1 must be non-null here, because GetType is called on it directly.
                if (!searchCriteriaItem.Value1.GetType().IsArray)
                {
                    // An empty string value returns null, and Build then leaves this item out
                    // entirely.
                    if (string.IsNullOrEmpty(searchCriteriaItem.Value1.ToString()))
                        return null;

                    // Matches the value against each field's name or its EnumMember value,
                    // ignoring case. For a field Active marked with EnumMember value "is-active",
                    // both "ACTIVE" and "is-active" select it.
                    var enumField = member.Type
                                          .GetFields()
                                          .Where(n => n.Name.ToLower() == searchCriteriaItem.Value1.ToString().ToLower() || n.GetCustomAttribute<EnumMemberAttribute>()?.Value.ToLower() == searchCriteriaItem.Value1.ToString().ToLower())
                                          .FirstOrDefault();

                    // No matching field throws InvalidSearchCriteriaException.
                    if (enumField == null)
                        throw new InvalidSearchCriteriaException($"Search criteria operation {searchCriteriaItem.Operation} is invalid or not supported.");

                    // GetValue(null) reads the static enum field, giving a constant of the enum
                    // type itself, so Equal and the other comparisons see matching operand types.
                    constant1 = System.Linq.Expressions.Expression.Constant(enumField.GetValue(null));
                    constant2 = System.Linq.Expressions.Expression.Constant(searchCriteriaItem.Value2);
                }
                else
                {
                    // An array value is never a string, so it is passed through unchanged. For In
                    // and NotIn its element type must be the enum type for Enumerable.Contains to
                    // bind.
                    constant1 = System.Linq.Expressions.Expression.Constant(searchCriteriaItem.Value1 is string
                        ? searchCriteriaItem.Value1.ToString().ToLowerInvariant()
                        : searchCriteriaItem.Value1);
                }
            }
            else if (member.Type == typeof(decimal?))
            {
                // Typing both constants as decimal? keeps a null bound typed for Between. Value1
                // and Value2 must be null or boxed decimals, since Expression.Constant rejects
                // other value types for decimal?.
                constant1 = System.Linq.Expressions.Expression.Constant(searchCriteriaItem.Value1, member.Type);
                constant2 = System.Linq.Expressions.Expression.Constant(searchCriteriaItem.Value2, member.Type);
            }
            else if (member.Type == typeof(DateTime))
            {
                // A non-nullable DateTime never gets a null bound: a missing Value1 becomes
                // DateTime.MinValue and a missing Value2 becomes DateTime.MaxValue, so Between
                // always emits both comparisons. Values must be boxed DateTime, or the direct
                // casts throw.
                constant1 = System.Linq.Expressions.Expression.Constant(searchCriteriaItem.Value1 == null ? DateTime.MinValue : (DateTime)searchCriteriaItem.Value1, member.Type);
                // The upper bound is moved to the last millisecond of its day, so a Value2 at
                // 00:00 becomes 23:59:59.999 and Between includes the whole end day. MaxValue is
                // used as is, because adding a day to it would overflow. Only constant2 is
                // adjusted, so operations reading Value1 are unaffected.
                constant2 = System.Linq.Expressions.Expression.Constant(searchCriteriaItem.Value2 == null ? DateTime.MaxValue : ((DateTime)searchCriteriaItem.Value2).AddDays(1).AddMilliseconds(-1), member.Type);
            }
            else if (member.Type == typeof(DateTime?))
            {
                // Nullable dates keep null as a typed DateTime? constant, so Between drops that
                // side instead of using MinValue or MaxValue. The upper bound gets the same
                // end-of-day extension.
                constant1 = System.Linq.Expressions.Expression.Constant(searchCriteriaItem.Value1 == null ? searchCriteriaItem.Value1 : ((DateTime?)searchCriteriaItem.Value1).Value, member.Type);
                constant2 = System.Linq.Expressions.Expression.Constant(searchCriteriaItem.Value2 == null ? searchCriteriaItem.Value2 : ((DateTime?)searchCriteriaItem.Value2).Value.AddDays(1).AddMilliseconds(-1), member.Type);
            }
            else if (member.Type.IsArray)
            {
                // For array members, JSON arrays become string[] constants. Other values keep
                // their runtime type, and a null value is typed as the member's own array type.
                if (searchCriteriaItem.Value1 != null && searchCriteriaItem.Value1.GetType() == typeof(JArray))
                {
                    constant1 = System.Linq.Expressions.Expression.Constant(JsonConvert.DeserializeObject<string[]>(searchCriteriaItem.Value1.ToString()), typeof(string[]));
                }
                else
                {
                    var constantType = searchCriteriaItem.Value1 != null
                               ? searchCriteriaItem.Value1.GetType()
                               : (member.Type);
                    constant1 = System.Linq.Expressions.Expression.Constant(searchCriteriaItem.Value1, constantType);
                }

                // Value2 gets the same treatment as Value1, though only Between reads it.
                if (searchCriteriaItem.Value2 != null && searchCriteriaItem.Value2.GetType() == typeof(JArray))
                {
                    constant2 = System.Linq.Expressions.Expression.Constant(JsonConvert.DeserializeObject<string[]>(searchCriteriaItem.Value2.ToString()), typeof(string[]));
                }
                else
                {
                    var constantType = searchCriteriaItem.Value2 != null
                               ? searchCriteriaItem.Value2.GetType()
                               : (member.Type);
                    constant2 = System.Linq.Expressions.Expression.Constant(searchCriteriaItem.Value2, constantType);
                }

            }
            else
            {
                // For a string property marked CaseInsensitiveSearchAttribute with a string[]
                // value, as used by In and NotIn, both sides are normalized here.
                // GetSafeStringExpression passes array constants through without trimming or
                // lowercasing.
                if (property?.GetCustomAttribute(typeof(CaseInsensitiveSearchAttribute)) != null && member.Type == typeof(string) && searchCriteriaItem.Value1 is string[])
                {
                    MethodCallExpression trimmedMember = System.Linq.Expressions.Expression.Call(member, _trimMethod);
                    member = System.Linq.Expressions.Expression.Call(trimmedMember, _toLowerMethod);
                    // For example, the values ["Foo", "BAR"] become ["foo", "bar"], and a stored "
                    // Bar " is compared as "bar", so it matches.
                    constant1 = System.Linq.Expressions.Expression.Constant(((string[])searchCriteriaItem.Value1).Select(c => c.ToLowerInvariant()).ToArray());
                }
                else
                {
                    // Other string values are lowercased to pair with the member side that
                    // GetSafeStringExpression trims and lowercases. A string[] without the
                    // attribute also lands here unchanged and is later compared against the raw,
                    // case-sensitive member. Non-string values keep their runtime type, which must
                    // match the member's type: an int value against a long property has no
                    // matching Equal.
                    constant1 = System.Linq.Expressions.Expression.Constant(searchCriteriaItem.Value1 is string
                        ? searchCriteriaItem.Value1.ToString().ToLowerInvariant()
                        : searchCriteriaItem.Value1);
                }

                // constant2 takes Value2's runtime type, or object when Value2 is null, so Between
                // on these members needs both bounds.
                constant2 = System.Linq.Expressions.Expression.Constant(searchCriteriaItem.Value2);
            }

            // Checked here, so an unknown operation is reported as InvalidSearchCriteriaException
            // rather than as a KeyNotFoundException from the dictionary lookup in
            // GetSafeStringExpression.
            if (!_operationExpressionMapping.ContainsKey(searchCriteriaItem.Operation))
            {
                throw new InvalidSearchCriteriaException($"Search criteria operation {searchCriteriaItem.Operation} is invalid or not supported.");
            }

            System.Linq.Expressions.Expression expression = (GetSafeStringExpression(member, searchCriteriaItem.Operation, constant1, constant2, isReferencedProperty));
            return expression;
        }

        /// <summary>
        /// Calls string.EndsWith(string) on the member. For string members it receives the trimmed,
        /// lowercased member and a lowercased value, so trailing whitespace in the stored value
        /// does not block a suffix match.
        /// </summary>
        private System.Linq.Expressions.Expression EndsWith(System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression expression)
        {
            return System.Linq.Expressions.Expression.Call(member, _stringEndsWithMethod, expression);
        }

        /// <summary>
        /// Builds the access chain recursively by splitting at the first dot, so "Address.City"
        /// becomes x.Address.City. Expression.Property throws ArgumentException for a name that is
        /// not a property, and the chain has no null checks on intermediate members.
        /// </summary>
        private System.Linq.Expressions.Expression GetMemberExpression(System.Linq.Expressions.Expression param, string propertyName)
        {
            if (propertyName.Contains("."))
            {
                int index = propertyName.IndexOf(".");
                MemberExpression member = System.Linq.Expressions.Expression.Property(param, propertyName.Substring(0, index));
                return GetMemberExpression(member, propertyName.Substring(index + 1));
            }
            else
                return System.Linq.Expressions.Expression.Property(param, propertyName);
        }

        /// <summary>
        /// Gets the PropertyInfo for the specified property name.
        /// </summary>
        /// <param name="propertyFullName">Full or partial name of the property.</param>
        /// <param name="type">T type of object.</param>
        /// <returns>PropertyInfo object of the specified property name.</returns>
        /// <exception cref="InvalidSearchCriteriaException">Thrown when the specified property cannot be found.</exception>
        private PropertyInfo GetProperty(string propertyFullName, Type type)
        {
            // Lowercases the whole path and walks it one segment at a time. Each step searches
            // only properties that carry JsonPropertyAttribute, compares their PropertyName
            // case-insensitively, then moves into the found property's type. Empty segments from
            // doubled or trailing dots are discarded, and the PropertyInfo of the last segment is
            // returned.
            string[] properties = propertyFullName.ToLower().Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            PropertyInfo propertyInfo = null;

            foreach (string propertyName in properties)
            {
                IEnumerable<PropertyInfo> properties1 = type.GetProperties().Where(x => x.GetCustomAttribute<JsonPropertyAttribute>() != null && x.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName.ToLower() == propertyName);

                // A segment with no matching JSON name throws, even when a CLR property of that
                // name exists.
                if (properties1 == null || properties1.Count() == 0)
                {
                    throw new InvalidSearchCriteriaException("Property not found");
                }

                // When several properties share the JSON name, the first one returned by
                // GetProperties is used.
                propertyInfo = properties1.First();
                type = propertyInfo.PropertyType;
            }

            return propertyInfo;
        }

        /// <summary>
        /// Wraps the chosen operation with string normalization. Non-string members, array values
        /// and referenced properties get the operation as is. String members are compared through
        /// member.Trim().ToLower() and guarded with member != null, so Equal "abc" yields x.Name !=
        /// null &amp;&amp; x.Name.Trim().ToLower() == "abc".
        /// </summary>
        private System.Linq.Expressions.Expression GetSafeStringExpression(System.Linq.Expressions.Expression member, SearchCriteriaOperation operation, System.Linq.Expressions.Expression constant1, System.Linq.Expressions.Expression constant2, bool isReferencedProperty = false)
        {
            if ((member.Type != typeof(string) || constant1.Type.IsArray) || isReferencedProperty)
            {
                return _operationExpressionMapping[operation](member, constant1, constant2);
            }
            else
            {
                System.Linq.Expressions.Expression expressionToCompare = member;

                // The whitespace checks must see the raw member, because they are themselves the
                // null test and string.IsNullOrWhiteSpace already ignores surrounding whitespace.
                if (operation != SearchCriteriaOperation.IsNullOrWhiteSpace && operation != SearchCriteriaOperation.IsNotNullNorWhiteSpace)
                {
                    MethodCallExpression trimmedMember = System.Linq.Expressions.Expression.Call(member, _trimMethod);
                    expressionToCompare = System.Linq.Expressions.Expression.Call(trimmedMember, _toLowerMethod);
                }

                // IsNull also uses the raw member, since calling Trim on a null string would throw
                // when the predicate runs in memory.
                System.Linq.Expressions.Expression expression = operation == SearchCriteriaOperation.IsNull
                    ? _operationExpressionMapping[operation](member, constant1, constant2)
                    : _operationExpressionMapping[operation](expressionToCompare, constant1, constant2);
                if (member.Type == typeof(string) && operation != SearchCriteriaOperation.IsNull)
                {
                    if (operation != SearchCriteriaOperation.IsNullOrWhiteSpace && operation != SearchCriteriaOperation.IsNotNullNorWhiteSpace)
                    {
                        // Every remaining operation gets the member != null guard first, so
                        // AndAlso stops before Trim is called on a null string. A null stored
                        // value therefore fails Equal, Contains and IsEmpty, and also IsNotEmpty.
                        var isNotNull = Expression.NotEqual(member, Expression.Constant(null));
                        expression = Expression.AndAlso(isNotNull, expression);
                    }
                }
                return expression;
            }
        }

        /// <summary>
        /// Builds a membership test in one of three shapes, depending on which side is an array. An
        /// array member against an array value tests for any shared element; an array member
        /// against a single constant tests whether the member contains it; a scalar member against
        /// an array value tests whether the values contain the member. Any other combination throws
        /// IgniteException.
        /// </summary>
        private System.Linq.Expressions.Expression In(
          System.Linq.Expressions.Expression member,
          System.Linq.Expressions.Expression expression)
        {
            //Detect when both sides are arrays
            //As would be the case for with string[] parameters
            if (member.Type.IsArray && expression.Type.IsArray)
            {
                // memberedType is the element type of the stored array and collectionType that of
                // the search values; they differ when the stored elements are value objects.
                var memberedType = member.Type.GetElementType();
                var collectionType = expression.Type.GetElementType();

                var containsParamExpr = Expression.Parameter(collectionType, "y");
                // Builds y => values.Contains(y), using Enumerable.Contains on the value array so
                // each stored element is looked up in it.
                var equalsExpr = Expression.Call(typeof(Enumerable), "Contains", new Type[] { collectionType }, expression, containsParamExpr);
                var containsLambdaExpr = Expression.Lambda(equalsExpr, containsParamExpr);
                // The only public two-parameter Any overload is Any(source, predicate), so First
                // finds it. It is closed over collectionType, which is why value-object elements
                // are projected to that type first.
                var anyMethod = typeof(Enumerable).GetMethods(BindingFlags.Static | BindingFlags.Public).First(m => m.Name == "Any" && m.GetParameters().Count() == 2);
                anyMethod = anyMethod.MakeGenericMethod(new[] { collectionType });

                // Value-object elements are mapped to one property before comparing: the one
                // marked SearchablePropertyAttribute, or else the first one GetProperties returns.
                // That property's type must equal collectionType for the Select and Any calls to
                // bind.
                if (memberedType != collectionType && memberedType.IsSubclassOf(typeof(ValueObject)))
                {
                    var searchableProperty = memberedType.GetProperties().Where(x => x.GetCustomAttribute<SearchablePropertyAttribute>() != null).FirstOrDefault();
                    var propertyName = string.Empty;

                    if (searchableProperty != null)
                    {
                        propertyName = searchableProperty.Name;
                    }
                    else
                    {
                        propertyName = memberedType.GetProperties().First().Name;
                    }

                    //Converts our member property to the string property
                    var selectMethod = typeof(Enumerable).GetMethods(BindingFlags.Static | BindingFlags.Public).Where(mi => mi.Name == "Select" && mi.GetParameters()[1].ParameterType.GetGenericArguments().Count() == 2).Single();
                    // The Select found above is the overload whose selector Func has two type
                    // arguments, which excludes the indexed overload. Closing it over memberedType
                    // and collectionType gives member.Select(z => z.Property).
                    selectMethod = selectMethod.MakeGenericMethod(new[] { memberedType, collectionType });
                    var selectedParam = Expression.Parameter(memberedType, "z");
                    var selectedMemberAccessExpr = Expression.Property(selectedParam, propertyName);
                    var selectedMemberLambdaExpr = Expression.Lambda(selectedMemberAccessExpr, selectedParam);
                    var selectCallExpression = Expression.Call(selectMethod, member, selectedMemberLambdaExpr);

                    return Expression.Call(anyMethod, selectCallExpression, containsLambdaExpr);
                }
                else
                {
                    // Plain element arrays need no projection: Tags ["a", "b"] against values
                    // ["b", "c"] becomes Any(Tags, y => values.Contains(y)), which is true because
                    // "b" is shared.
                    return Expression.Call(anyMethod, member, containsLambdaExpr);
                }

            }
            //array inside a list
            else if (member.Type.IsArray && expression is ConstantExpression)
            {
                // Tests a stored array against one value as member.Contains(value). The generic
                // argument is taken from the value's type, so that type must equal the array's
                // element type.
                return Expression.Call(typeof(Enumerable), "Contains", new Type[] { expression.Type }, member, expression);
            }
            //the member without an array
            else if (member != null && expression.Type.IsArray)
            {
                // Tests a scalar member against a value array as values.Contains(member). The
                // array's element type must equal the member's type; a string member with
                // CaseInsensitiveSearchAttribute arrives here already trimmed and lowercased.
                return Expression.Call(typeof(Enumerable), "Contains", new Type[] { member.Type }, expression, member);
            }
            else
                throw new IgniteException("Invalid IN clause.");
        }

        /// <summary>
        /// Mirrors In with each test negated, but in the array-against-array shape the negation
        /// sits inside the predicate. The result is Any(member, y =&gt; !values.Contains(y)), true
        /// when at least one stored element lies outside the values. Stored ["a", "b"] against
        /// ["b"] is therefore true, and an empty stored array gives false.
        /// </summary>
        private System.Linq.Expressions.Expression NotIn(
          System.Linq.Expressions.Expression member,
          System.Linq.Expressions.Expression expression)
        {
            //Detect when both sides are arrays
            //As would be the case for with string[] parameters
            if (member.Type.IsArray && expression.Type.IsArray)
            {
                var memberedType = member.Type.GetElementType();
                var collectionType = expression.Type.GetElementType();

                var containsParamExpr = Expression.Parameter(collectionType, "y");
                var notExpr = Expression.Not(Expression.Call(typeof(Enumerable), "Contains", new Type[] { collectionType }, expression, containsParamExpr));
                var containsLambdaExpr = Expression.Lambda(notExpr, containsParamExpr);
                var anyMethod = typeof(Enumerable).GetMethods(BindingFlags.Static | BindingFlags.Public).First(m => m.Name == "Any" && m.GetParameters().Count() == 2);
                anyMethod = anyMethod.MakeGenericMethod(new[] { collectionType });

                // Value-object elements are projected to their searchable or first property
                // exactly as in In.
                if (memberedType != collectionType && memberedType.IsSubclassOf(typeof(ValueObject)))
                {
                    var searchableProperty = memberedType.GetProperties().Where(x => x.GetCustomAttribute<SearchablePropertyAttribute>() != null).FirstOrDefault();
                    var propertyName = string.Empty;

                    if (searchableProperty != null)
                    {
                        propertyName = searchableProperty.Name;
                    }
                    else
                    {
                        propertyName = memberedType.GetProperties().First().Name;
                    }
                    //Converts our member property to the string property
                    var selectMethod = typeof(Enumerable).GetMethods(BindingFlags.Static | BindingFlags.Public).Where(mi => mi.Name == "Select" && mi.GetParameters()[1].ParameterType.GetGenericArguments().Count() == 2).Single();
                    selectMethod = selectMethod.MakeGenericMethod(new[] { memberedType, collectionType });
                    var selectedParam = Expression.Parameter(memberedType, "z");
                    var selectedMemberAccessExpr = Expression.Property(selectedParam, propertyName);
                    var selectedMemberLambdaExpr = Expression.Lambda(selectedMemberAccessExpr, selectedParam);
                    var selectCallExpression = Expression.Call(selectMethod, member, selectedMemberLambdaExpr);

                    return Expression.Call(anyMethod, selectCallExpression, containsLambdaExpr);
                }
                else
                {
                    return Expression.Call(anyMethod, member, containsLambdaExpr);
                }

            }
            //array inside a list
            else if (member.Type.IsArray && expression is ConstantExpression)
            {
                // Negates member.Contains(value) for a stored array and a single value.
                return Expression.Not(Expression.Call(typeof(Enumerable), "Contains", new Type[] { expression.Type }, member, expression));
            }
            //the member without an array
            else if (member != null && expression.Type.IsArray)
            {
                // Negates values.Contains(member), so a null string member passes unless the
                // values contain null.
                return Expression.Not(Expression.Call(typeof(Enumerable), "Contains", new Type[] { member.Type }, expression, member));
            }
            else
                throw new IgniteException("Invalid IN clause.");
        }

        /// <summary>
        /// Calls string.StartsWith(string) on the member. A string member arrives trimmed and
        /// lowercased, so leading whitespace in the stored value does not block a prefix match.
        /// </summary>
        private System.Linq.Expressions.Expression StartsWith(System.Linq.Expressions.Expression member, System.Linq.Expressions.Expression expression)
        {
            return System.Linq.Expressions.Expression.Call(member, _stringStartsWithMethod, expression);
        }
    }
}
