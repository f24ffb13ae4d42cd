/*
 * StringEnumConverter writes and reads this token type as the string "bearer" instead of the
 * number 0.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PribeVio.Ignite.AuthenticationProviders.Auth0
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TokenTypes
    {
        [EnumMember(Value = "bearer")]
        Bearer = 0
    }
}
