/*
 * Rule that limits the length of a value's text form, with the limit fixed at creation. Null
 * values pass, so absence must be checked by another rule.
 */
using System;

namespace PribeVio.Ignite.Validation.PropertyValidationRules
{
    public class MaximumLengthPropertyValidationRule : IPropertyValidationRule
    {
        private MaximumLengthPropertyValidationRule()
        {
        }

        public uint MaximumLength { get; private set; }

        public static MaximumLengthPropertyValidationRule CreateNew(uint maximumLength)
        {
            MaximumLengthPropertyValidationRule maximumLengthPropertyValidationRule = new MaximumLengthPropertyValidationRule()
            {
                MaximumLength = maximumLength
            };

            return maximumLengthPropertyValidationRule;
        }

        public ValidationError[] Validate(string propertyName, object value)
        {
            if (value != null)
            {
                // Interpolation turns the value into text with ToString, so non-strings are
                // measured too; e.g. the int 12345 is 5 characters and fails a maximum of 4. A
                // maximum of 0 allows only values whose text is empty.
                bool validationResult = $"{value}".Length <= MaximumLength;

                if (!validationResult)
                {
                    return new[] { new ValidationError($"Value of property '{propertyName}' has more characters than the maximum length ({MaximumLength}) for this property.") };
                }
            }

            return Array.Empty<ValidationError>();
        }
    }
}
