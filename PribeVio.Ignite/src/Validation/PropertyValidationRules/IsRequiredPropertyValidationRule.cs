/*
 * Rule that requires a string with at least one non-whitespace character.
 */
using System;

namespace PribeVio.Ignite.Validation.PropertyValidationRules
{
    public class IsRequiredPropertyValidationRule : IPropertyValidationRule
    {
        private IsRequiredPropertyValidationRule()
        {
        }

        public static IsRequiredPropertyValidationRule CreateNew()
        {
            return new IsRequiredPropertyValidationRule();
        }

        public ValidationError[] Validate(string propertyName, object value)
        {
            // Non-string values become null under the cast and so fail; e.g. the int 5 is reported
            // as missing, just like null, "" and "  ".
            bool validationResult = !string.IsNullOrWhiteSpace(value as string);

            return !validationResult ? new[] { new ValidationError($"Property '{propertyName}' is required.") } : Array.Empty<ValidationError>();
        }
    }
}
