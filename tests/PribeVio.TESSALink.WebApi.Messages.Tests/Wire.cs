using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Tests
{
    /// <summary>
    /// The HTTP repository's part of a call: the request message is written with JsonConvert and
    /// the response read back into the output message type, as the HTTP domain services receive it.
    /// </summary>
    internal static class Wire
    {
        public static string Send(object message) => JsonConvert.SerializeObject(message);

        public static T Receive<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
