using Newtonsoft.Json.Linq;

namespace PribeVio.Ignite.Search
{
    public partial class SearchCriteriaItem<T>
    {
        /// <summary>
        /// A JSON array sent by a client becomes a string[] of its values, the same form the
        /// expression builder uses for arrays. Any other value is returned as it is.
        /// </summary>
        private static object ConvertJArrayToArray(object value)
        {
            if (value is JArray jArray)
            {
                return jArray.ToObject<string[]>();
            }

            return value;
        }
    }
}
