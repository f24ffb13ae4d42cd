/*
 * Rule that passes only a boolean true and otherwise returns one error.
 */
using System;

namespace PribeVio.Ignite.Validation.PropertyValidationRules
{
    public class IsTruePropertyValidationRule : IPropertyValidationRule
    {
        private IsTruePropertyValidationRule()
        {
        }

        public static IsTruePropertyValidationRule CreateNew()
        {
            return new IsTruePropertyValidationRule();
        }

        public ValidationError[] Validate(string propertyName, object value)
        {
            // Any non-bool value, including null from an unset bool?, fails with a type error
            // before the true check is reached.
            if (!(value is bool actualValue))
            {
                return new[] { new ValidationError($"Value of property '{propertyName}' must be a boolean.") };
            }

            return !actualValue ? new[] { new ValidationError($"Value of property '{propertyName}' must be set to true.") } : Array.Empty<ValidationError>();
        }
    }
}
