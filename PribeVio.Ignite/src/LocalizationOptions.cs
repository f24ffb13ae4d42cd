namespace PribeVio.Ignite
{
    /// <summary>
    /// Each culture is given as a string name rather than as a CultureInfo.
    /// </summary>
    public class LocalizationOptions
    {
        /// <summary>
        /// Default UI Culture to fallback to if the application does not support the user culture
        /// </summary>
        public string DefaultCulture { get; set; }

        /// <summary>
        /// UI Culture Resource Path
        /// </summary>
        public string ResourcesPath { get; set; }

        /// <summary>
        /// Culture infos that the resource provider supports
        /// </summary>
        public string[] SupportedCultures { get; set; }
    }
}
