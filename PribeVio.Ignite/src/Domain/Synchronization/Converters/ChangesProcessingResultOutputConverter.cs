/*
 * Reads a status document into T by copying its output property to processingResult when
 * runtimeStatus is Completed, or to error when it is Failed. It then populates a fresh T from the
 * adjusted object. Writing throws NotSupportedException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PribeVio.Ignite.Domain.Synchronization.Converters
{
    public class ChangesProcessingResultOutputConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var result = JObject.Load(reader);

            if (result.Property("runtimeStatus").Value.ToString() == "Completed")
            {
                result.Add("processingResult", result.Property("output")?.Value);
            }
            else if (result.Property("runtimeStatus").Value.ToString() == "Failed")
            {
                result.Add("error", result.Property("output").Value);
            }

            // Activator.CreateInstance requires T to have a public parameterless constructor.
            T target = Activator.CreateInstance<T>();

            serializer.Populate(result.CreateReader(), target);

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
