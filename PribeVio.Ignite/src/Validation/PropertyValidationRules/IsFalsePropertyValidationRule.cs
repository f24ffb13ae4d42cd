/*
 * Rule that passes only a boolean false and otherwise returns one error.
 */
using System;

namespace PribeVio.Ignite.Validation.PropertyValidationRules
{
    public class IsFalsePropertyValidationRule : IPropertyValidationRule
    {
        private IsFalsePropertyValidationRule()
        {
        }

        public static IsFalsePropertyValidationRule CreateNew()
        {
            return new IsFalsePropertyValidationRule();
        }

        public ValidationError[] Validate(string propertyName, object value)
        {
            // Any non-bool value, including null from an unset bool?, fails with a type error
            // before the false check is reached.
            if (!(value is bool actualValue))
            {
                return new[] { new ValidationError($"Value of property '{propertyName}' must be a boolean.") };
            }

            return actualValue ? new[] { new ValidationError($"Value of property '{propertyName}' must be set to false.") } : Array.Empty<ValidationError>();
        }
    }
}
