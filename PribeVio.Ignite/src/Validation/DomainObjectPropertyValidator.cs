/*
 * Builds and runs the list of validation rules for one property of a domain object. CreateNew
 * records the property's lambda and its name. Each fluent method appends one rule and returns the
 * same validator, so calls can be chained, and the rules keep that order. Validate passes the
 * property name and a value to every rule and concatenates the errors, so all failures are
 * reported together instead of stopping at the first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Validation.PropertyValidationRules;

namespace PribeVio.Ignite.Validation
{
    public class DomainObjectPropertyValidator<TProperty> : IDomainObjectPropertyValidator
    {
        /// <summary>
        /// Rules are kept in the order the fluent methods were called; duplicates are allowed, e.g.
        /// two HasMaximumLength calls both run.
        /// </summary>
        private readonly List<IPropertyValidationRule> _propertyValidationRules;

        protected DomainObjectPropertyValidator()
        {
            _propertyValidationRules = new List<IPropertyValidationRule>();
        }

        /// <summary>
        /// Returns a copy of the rule list.
        /// </summary>
        public IReadOnlyCollection<IPropertyValidationRule> PropertyValidationRules => _propertyValidationRules?.ToArray();
        public LambdaExpression PropertyExpression { get; private set; }
        public string PropertyName { get; private set; }

        /// <summary>
        /// PropertyName is taken from the expression's PropertyInfo and is the name that appears in
        /// every error message.
        /// </summary>
        public static IDomainObjectPropertyValidator CreateNew(LambdaExpression propertyExpression)
        {
            IDomainObjectPropertyValidator domainObjectPropertyValidator = new DomainObjectPropertyValidator<TProperty>()
            {
                PropertyExpression = propertyExpression,
                PropertyName = propertyExpression.GetPropertyInfo().Name
            };

            return domainObjectPropertyValidator;
        }

        public IDomainObjectPropertyValidator HasMaximumLength(uint maximumLength)
        {
            _propertyValidationRules.Add(MaximumLengthPropertyValidationRule.CreateNew(maximumLength));

            return this;
        }

        public IDomainObjectPropertyValidator HasMinimumLength(uint minimumLength)
        {
            _propertyValidationRules.Add(MinimumLengthPropertyValidationRule.CreateNew(minimumLength));

            return this;
        }

        public IDomainObjectPropertyValidator IsFalse()
        {
            _propertyValidationRules.Add(IsFalsePropertyValidationRule.CreateNew());

            return this;
        }

        public IDomainObjectPropertyValidator IsNotNull()
        {
            _propertyValidationRules.Add(IsNotNullPropertyValidationRule.CreateNew());

            return this;
        }

        public IDomainObjectPropertyValidator IsNull()
        {
            _propertyValidationRules.Add(IsNullPropertyValidationRule.CreateNew());

            return this;
        }

        public IDomainObjectPropertyValidator IsRequired()
        {
            _propertyValidationRules.Add(IsRequiredPropertyValidationRule.CreateNew());

            return this;
        }

        public IDomainObjectPropertyValidator IsTrue()
        {
            _propertyValidationRules.Add(IsTruePropertyValidationRule.CreateNew());

            return this;
        }

        /// <summary>
        /// Takes a value that has already been read, not the domain object. A rule returning null
        /// or an empty array adds nothing, and with no rules the result is an empty array.
        /// </summary>
        public IValidationError[] Validate(object valueToValidate)
        {
            List<IValidationError> validationErrors = new List<IValidationError>();

            foreach (IPropertyValidationRule propertyValidationRule in _propertyValidationRules)
            {
                ValidationError[] errors = propertyValidationRule.Validate(PropertyName, valueToValidate);

                if (errors == null || errors.Length == 0) continue;
                validationErrors.AddRange(errors);
            }

            return validationErrors.ToArray();
        }
    }
}
