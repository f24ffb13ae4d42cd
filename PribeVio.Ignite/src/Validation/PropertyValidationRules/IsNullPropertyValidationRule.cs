/*
 * Rule that passes only a null value; any non-null value, even an empty string, zero or false,
 * produces one error.
 */
using System;

namespace PribeVio.Ignite.Validation.PropertyValidationRules
{
    public class IsNullPropertyValidationRule : IPropertyValidationRule
    {
        private IsNullPropertyValidationRule()
        {
        }

        public static IsNullPropertyValidationRule CreateNew()
        {
            return new IsNullPropertyValidationRule();
        }

        public ValidationError[] Validate(string propertyName, object value)
        {
            return value != null ? new[] { new ValidationError($"Value of property '{propertyName}' must be null.") } : Array.Empty<ValidationError>();
        }
    }
}
