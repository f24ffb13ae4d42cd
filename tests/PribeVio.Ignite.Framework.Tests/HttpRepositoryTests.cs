/*
 * Drives HttpRepository against LocalHttpServer over a real loopback socket. The tests check the
 * request it sends (method, JSON body, the Authorization and Time-Zone-Offset headers) and how it
 * reads an answer depending on its content type. They also check which text an IgniteException
 * carries for a 400 and for other failing status codes.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using PribeVio.Ignite.Repositories.Http;
using Xunit;

namespace PribeVio.Ignite.Framework.Tests
{
    public class HttpRepositoryTests
    {
        public class Greeting
        {
            /// <summary>
            /// The JSON name is lower-case "text", which the request body assertion compares
            /// literally.
            /// </summary>
            [JsonProperty("text")]
            public string Text { get; set; }
        }

        private static HttpRepository CreateRepository()
        {
            return new HttpRepository(Options.Create(new HttpRepositoryOptions { TimeoutInMinutes = 1 }));
        }

        [Fact]
        public async Task Post_sends_json_with_token_and_reads_json_answer()
        {
            using var server = new LocalHttpServer(200, "OK", "application/json; charset=utf-8", "{\"text\":\"pong\"}");

            // The token argument is expected to arrive unchanged as the Authorization header.
            Greeting answer = await CreateRepository().Post<Greeting, Greeting>(server.BaseUrl + "tenant/tenant::1/asset", "Bearer abc", new Greeting { Text = "ping" });

            Assert.Equal("pong", answer.Text);
            Assert.Equal("POST", server.RequestMethod);
            Assert.Equal("{\"text\":\"ping\"}", server.RequestBody);
            Assert.Equal("Bearer abc", server.RequestHeaders["Authorization"]);
            // Only the header's presence is checked, not its value.
            Assert.True(server.RequestHeaders.ContainsKey("Time-Zone-Offset"));
        }

        [Fact]
        public async Task Typed_post_with_non_json_answer_gives_default_but_get_still_reads_it()
        {
            using var server = new LocalHttpServer(200, "OK", "text/plain", "true");
            HttpRepository repository = CreateRepository();

            // The body "true" is served as text/plain. The typed Post is expected to give
            // default(bool), which is false, while Get on the same server parses it to true.
            Assert.False(await repository.Post<string[], bool>(server.BaseUrl + "hasProtected", new[] { "asset::1" }));
            Assert.True(await repository.Get<bool>(server.BaseUrl + "exists"));
        }

        [Fact]
        public async Task Bad_request_carries_the_body_and_other_errors_the_reason_phrase()
        {
            HttpRepository repository = CreateRepository();

            using (var server = new LocalHttpServer(400, "Bad Request", "text/plain", "Name is required."))
            {
                IgniteException exception = await Assert.ThrowsAsync<IgniteException>(() => repository.Put<Greeting, Greeting>(server.BaseUrl + "x", new Greeting()));
                // For a 400 the exception message is the response body.
                Assert.Equal("Name is required.", exception.Message);
            }

            using (var server = new LocalHttpServer(401, "Unauthorized", "text/plain", "token expired"))
            {
                IgniteException exception = await Assert.ThrowsAsync<IgniteException>(() => repository.Get<Greeting>(server.BaseUrl + "x"));
                // For a 401 the message is the reason phrase, and the body "token expired" is not
                // used.
                Assert.Equal("Unauthorized", exception.Message);
            }
        }
    }
}
