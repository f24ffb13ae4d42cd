/*
 * Rule that fails with one error when the value is null and returns an empty array for any other
 * value, including an empty string or false.
 */
using System;

namespace PribeVio.Ignite.Validation.PropertyValidationRules
{
    public class IsNotNullPropertyValidationRule : IPropertyValidationRule
    {
        private IsNotNullPropertyValidationRule()
        {
        }

        public static IsNotNullPropertyValidationRule CreateNew()
        {
            return new IsNotNullPropertyValidationRule();
        }

        public ValidationError[] Validate(string propertyName, object value)
        {
            return value == null ? new[] { new ValidationError($"Value of property '{propertyName}' cannot be null.") } : Array.Empty<ValidationError>();
        }
    }
}
