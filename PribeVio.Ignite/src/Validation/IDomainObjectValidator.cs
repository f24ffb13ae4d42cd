using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using PribeVio.Ignite;

namespace PribeVio.Ignite.Validation
{
    /// <summary>
    /// Collects one property validator for each rule added through AddRuleFor.
    /// </summary>
    public interface IDomainObjectValidator<T> where T : DomainObject
    {
        IReadOnlyCollection<IDomainObjectPropertyValidator> DomainObjectPropertyValidationRules { get; }

        /// <summary>
        /// Creates a new property validator for the given <paramref name="propertyExpression"/>
        /// </summary>
        IDomainObjectPropertyValidator AddRuleFor<TProperty>(Expression<Func<T, TProperty>> propertyExpression);

        /// <summary>
        /// Validates the entire domain object
        /// </summary>
        IValidationResult Validate(T objectToValidate);

        /// <summary>
        /// Validates the given property part of the domain object
        /// </summary>
        IValidationResult Validate<TProperty>(Expression<Func<T, TProperty>> propertyExpression, TProperty valueToValidate);
    }
}
