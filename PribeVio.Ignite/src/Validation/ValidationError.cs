/*
 * Carries one validation message; a null message throws at construction, and ToString returns the
 * message unchanged.
 */
namespace PribeVio.Ignite.Validation
{
    public class ValidationError : IValidationError
    {
        public ValidationError(string message)
        {
            Message = message ?? throw new IgniteException(nameof(message));
        }

        public string Message { get; private set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
