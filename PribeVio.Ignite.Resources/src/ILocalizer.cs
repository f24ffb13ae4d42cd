/*
 * Defines the contract for fetching a display string by its key.
 */
namespace PribeVio.Ignite.Resources
{
    public interface ILocalizer
    {
        string GetString(string key);
    }
}
