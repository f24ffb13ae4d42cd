using System.Collections.Generic;

namespace PribeVio.Ignite.Validation
{
    /// <summary>
    /// Reports whether validation passed, along with a read-only collection of the errors found.
    /// </summary>
    public interface IValidationResult
    {
        bool IsValid { get; }

        IReadOnlyCollection<IValidationError> ValidationErrors { get; }
    }
}
