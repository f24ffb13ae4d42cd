/*
 * Base class for per-type validators. A subclass registers rules with AddRuleFor, one property
 * validator per property, and callers then check either a whole object or a single proposed value.
 * Whole-object validation reads each registered property from the object and gathers errors across
 * all of them. It then throws one IgniteValidationException holding every error, or returns an
 * empty ValidationResult on success. A returned result is therefore always valid, and failures
 * surface only as the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using PribeVio.Ignite.Extensions;

namespace PribeVio.Ignite.Validation
{
    public abstract class DomainObjectValidator<T> : IDomainObjectValidator<T>
        where T : DomainObject
    {
        /// <summary>
        /// Keyed by PropertyInfo, so each property has at most one rule chain.
        /// </summary>
        private readonly Dictionary<PropertyInfo, IDomainObjectPropertyValidator> _domainObjectPropertyValidator;

        protected DomainObjectValidator()
        {
            _domainObjectPropertyValidator = new Dictionary<PropertyInfo, IDomainObjectPropertyValidator>();
        }

        public IReadOnlyCollection<IDomainObjectPropertyValidator> DomainObjectPropertyValidationRules => _domainObjectPropertyValidator.Values;

        /// <summary>
        /// Returns the new property validator so the caller can chain rule methods on it;
        /// registering the same property twice throws.
        /// </summary>
        public IDomainObjectPropertyValidator AddRuleFor<TProperty>(Expression<Func<T, TProperty>> propertyExpression)
        {
            if (propertyExpression == null) throw new IgniteValidationException("Property expression is required.");

            PropertyInfo propertyInfo = propertyExpression.GetPropertyInfo();
            IDomainObjectPropertyValidator domainObjectPropertyValidator = DomainObjectPropertyValidator<TProperty>.CreateNew(propertyExpression);

            if (_domainObjectPropertyValidator.ContainsKey(propertyInfo)) throw new IgniteValidationException($"Rules for property {propertyInfo.Name} are already defined.");

            _domainObjectPropertyValidator.Add(propertyInfo, domainObjectPropertyValidator);

            return domainObjectPropertyValidator;
        }

        public IValidationResult Validate(T objectToValidate)
        {
            List<IValidationError> validationErrors = new List<IValidationError>();

            foreach (IDomainObjectPropertyValidator domainObjectPropertyValidator in _domainObjectPropertyValidator.Values)
            {
                IValidationError[] errors = ValidateProperty(objectToValidate, domainObjectPropertyValidator);

                if (errors != null && errors.Length > 0) validationErrors.AddRange(errors);
            }

            if (validationErrors.Count > 0)
            {
                throw new IgniteValidationException(validationErrors.ToArray());
            }

            return ValidationResult.CreateNew();
        }

        /// <summary>
        /// Checks a single value against the rules registered for that property, without needing an
        /// object; a property with no registered rules throws instead of passing.
        /// </summary>
        public IValidationResult Validate<TProperty>(Expression<Func<T, TProperty>> propertyExpression, TProperty valueToValidate)
        {
            PropertyInfo propertyInfo = propertyExpression.GetPropertyInfo();

            if (!_domainObjectPropertyValidator.ContainsKey(propertyInfo)) throw new IgniteValidationException($"Missing validation rule for {propertyInfo.Name}.");

            IDomainObjectPropertyValidator domainObjectPropertyValidator = _domainObjectPropertyValidator[propertyInfo];
            IValidationError[] errors = domainObjectPropertyValidator.Validate(valueToValidate);

            if (errors.Length > 0) throw new IgniteValidationException(errors);

            return ValidationResult.CreateNew();
        }

        private IValidationError[] ValidateProperty(T objectToValidate, IDomainObjectPropertyValidator domainObjectPropertyValidator)
        {
            // The lambda is compiled on every call and invoked on the object to read the current
            // property value.
            object value = domainObjectPropertyValidator.PropertyExpression.Compile().DynamicInvoke(objectToValidate);

            return domainObjectPropertyValidator.Validate(value);
        }
    }
}
