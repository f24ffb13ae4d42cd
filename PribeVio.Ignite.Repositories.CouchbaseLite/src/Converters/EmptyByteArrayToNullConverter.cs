/*
 * A write-only Json.NET converter that writes a zero-length byte[] as JSON null and passes every
 * other value to the writer unchanged.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Repositories.CouchbaseLite.Converters
{
    public class EmptyByteArrayToNullConverter : JsonConverter
    {
        /// <summary>
        /// With reading off, Json.NET uses its own byte[] handling when deserializing and does not
        /// call ReadJson here.
        /// </summary>
        public override bool CanRead => false;
        public override bool CanWrite => true;

        public override bool CanConvert(Type objectType) => typeof(byte[]).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // For example, new byte[0] is written as null, while a three-byte array goes to
            // WriteValue, which Json.NET writes as a base64 string.
            if (value is byte[] byteArray && !byteArray.Any())
            {
                serializer.Serialize(writer, null);
            }
            else
            {
                writer.WriteValue(value);
            }
        }
    }
}
