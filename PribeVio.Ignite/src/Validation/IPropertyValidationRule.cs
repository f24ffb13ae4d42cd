/*
 * Declares a rule that checks a named property's value and returns its validation errors.
 */
namespace PribeVio.Ignite.Validation
{
    public interface IPropertyValidationRule
    {
        ValidationError[] Validate(string propertyName, object value);
    }
}
