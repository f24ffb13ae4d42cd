using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.Ignite.Validation
{
    /// <summary>
    /// Thrown when a domain object or a validation rule setup is invalid. When built from
    /// validation errors, the message lists every error message, one per line.
    /// </summary>
    public class IgniteValidationException : IgniteException
    {
        public IgniteValidationException(string message) : this(message, null)
        {

        }

        public IgniteValidationException(string message, Exception innerException) : base(message, innerException)
        {
            ValidationErrors = Array.Empty<IValidationError>();
        }

        public IgniteValidationException(params IValidationError[] validationErrors)
            : base(string.Join(Environment.NewLine, (validationErrors ?? Array.Empty<IValidationError>()).Where(x => x != null).Select(x => x.Message)))
        {
            ValidationErrors = validationErrors ?? Array.Empty<IValidationError>();
        }

        public IReadOnlyCollection<IValidationError> ValidationErrors { get; }
    }
}
