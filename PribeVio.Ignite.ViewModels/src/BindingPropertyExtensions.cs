namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// Builds binding paths from property names: "Data".CreateBindingProperty("Number") gives
    /// "Data.Number".
    /// </summary>
    public static class BindingPropertyExtensions
    {
        public static string CreateBindingProperty(this string propertyName, params string[] childPropertyNames)
        {
            return childPropertyNames == null || childPropertyNames.Length == 0
                ? propertyName
                : propertyName + "." + string.Join(".", childPropertyNames);
        }
    }
}
