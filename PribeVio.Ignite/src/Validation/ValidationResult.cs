/*
 * Holds a list of validation errors and reports the result as valid when the list is empty. Errors
 * can still be added after creation through the chainable AddValidationError.
 */
using System.Collections.Generic;

namespace PribeVio.Ignite.Validation
{
    public class ValidationResult : IValidationResult
    {
        private readonly List<IValidationError> _validationErrors;

        private ValidationResult()
        {
            _validationErrors = new List<IValidationError>();
        }

        public bool IsValid => _validationErrors.Count == 0;
        /// <summary>
        /// Exposes the live list, so errors added later show through references taken earlier.
        /// </summary>
        public IReadOnlyCollection<IValidationError> ValidationErrors => _validationErrors;

        /// <summary>
        /// With no arguments, params passes an empty array and the result is valid; an explicit
        /// null array throws.
        /// </summary>
        public static ValidationResult CreateNew(params IValidationError[] validationErrors)
        {
            var validationResult = new ValidationResult();

            validationResult.AddValidationError(validationErrors);

            return validationResult;
        }

        public ValidationResult AddValidationError(params IValidationError[] validationErrors)
        {
            if (validationErrors == null) throw new IgniteValidationException("Validation errors are required.");

            _validationErrors.AddRange(validationErrors);

            return this;
        }
    }
}
