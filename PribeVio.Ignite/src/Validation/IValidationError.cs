/*
 * Describes a validation error by its message text.
 */
namespace PribeVio.Ignite.Validation
{
    public interface IValidationError
    {
        string Message { get; }
    }
}
