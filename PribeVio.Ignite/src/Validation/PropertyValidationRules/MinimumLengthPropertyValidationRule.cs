/*
 * Rule that sets a lower bound on the length of a value's text form, with the bound fixed at
 * creation. Null values pass, so absence must be checked by another rule.
 */
using System;

namespace PribeVio.Ignite.Validation.PropertyValidationRules
{
    public class MinimumLengthPropertyValidationRule : IPropertyValidationRule
    {
        private MinimumLengthPropertyValidationRule()
        {
        }

        public uint MinimumLength { get; private set; }

        public static MinimumLengthPropertyValidationRule CreateNew(uint minimumLength)
        {
            MinimumLengthPropertyValidationRule minimumLengthPropertyValidationRule = new MinimumLengthPropertyValidationRule()
            {
                MinimumLength = minimumLength
            };

            return minimumLengthPropertyValidationRule;
        }

        public ValidationError[] Validate(string propertyName, object value)
        {
            if (value != null)
            {
                // Interpolation turns the value into text with ToString, so non-strings are
                // measured too; e.g. "ab" has 2 characters and fails a minimum of 3. A minimum of
                // 0 accepts every non-null value.
                bool validationResult = $"{value}".Length >= MinimumLength;

                if (!validationResult)
                {
                    return new[] { new ValidationError($"Value of property '{propertyName}' has less characters than the minimum length ({MinimumLength}) for this property.") };
                }
            }

            return Array.Empty<ValidationError>();
        }
    }
}
