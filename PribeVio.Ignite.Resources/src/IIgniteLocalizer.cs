namespace PribeVio.Ignite.Resources
{
    public interface IIgniteLocalizer
    {
        /// <summary>
        /// Returns the Ignite text for key in the current culture.
        /// </summary>
        string GetString(string key);
    }
}
