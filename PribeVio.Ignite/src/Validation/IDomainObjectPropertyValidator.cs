using System.Linq.Expressions;

namespace PribeVio.Ignite.Validation
{
    /// <summary>
    /// Built by chaining rule methods, each of which returns this validator.
    /// </summary>
    public interface IDomainObjectPropertyValidator
    {
        LambdaExpression PropertyExpression { get; }

        string PropertyName { get; }

        /// <summary>
        /// Specifies that the maximum length is <paramref name="maximumLength"/>
        /// </summary>
        IDomainObjectPropertyValidator HasMaximumLength(uint maximumLength);

        /// <summary>
        /// Specifies that the minimum length is <paramref name="minimumLength"/>
        /// </summary>
        IDomainObjectPropertyValidator HasMinimumLength(uint minimumLength);

        /// <summary>
        /// Specifies that the property should be false
        /// </summary>
        IDomainObjectPropertyValidator IsFalse();

        /// <summary>
        /// Specifies that the property should not be null
        /// </summary>
        IDomainObjectPropertyValidator IsNotNull();

        /// <summary>
        /// Specifies that the property should be null
        /// </summary>
        IDomainObjectPropertyValidator IsNull();

        /// <summary>
        /// Specifies that the property is required - either not null for reference types; greater than 0 for numeric types; not empty for string types; etc.
        /// </summary>
        IDomainObjectPropertyValidator IsRequired();

        /// <summary>
        /// Specifies that the property should be true
        /// </summary>
        IDomainObjectPropertyValidator IsTrue();

        /// <summary>
        /// Specifies the validation, and returns the relevant list of validation errors
        /// </summary>
        IValidationError[] Validate(object valueToValidate);
    }
}
