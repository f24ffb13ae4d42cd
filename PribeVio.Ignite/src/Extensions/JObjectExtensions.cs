/*
 * Turns a JObject into an ExpandoObject by writing it out as JSON text and reading it back with
 * ExpandoObjectConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Dynamic;

namespace PribeVio.Ignite.Extensions
{
    public static class JObjectExtensions
    {
        public static object ToExpandoObject(this JObject value)
        {
            return JsonConvert.DeserializeObject<ExpandoObject>(value.ToString(), new ExpandoObjectConverter());
        }
    }
}
