/*
 * Sends DELETE, GET, PATCH, POST and PUT requests and turns failed responses into IgniteException.
 * Each public overload without an authentication argument forwards null. Every call builds its own
 * HttpClientHandler and HttpClient, with the timeout taken from the options, and disposes them
 * when the call ends. CreateHttpClientHandler and CreateHttpRequestMessage read the same options
 * to decide how the client certificate is presented, whether a protected URL gets an encrypted
 * external IP header, and what time zone offset header to add. PATCH, POST and PUT go through the
 * two private Send methods, which retry transport failures with Polly, while DELETE and GET send
 * once.
 */
using PribeVio.Ignite.Repositories.Http;
using PribeVio.Ignite.Security;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Repositories.Http
{
    public class HttpRepository : IHttpRepository
    {
        private readonly HttpRepositoryOptions _httpRepositoryOptions;

        public HttpRepository(Microsoft.Extensions.Options.IOptions<HttpRepositoryOptions> options)
        {
            // A null options value fails here at construction, so the other methods read
            // _httpRepositoryOptions without checking it.
            _httpRepositoryOptions = options.Value ?? throw new ArgumentNullException(nameof(options.Value));
        }

        public IUnitOfWork UnitOfWork { get; set; }

        public async Task Delete(string requestUri)
        {
            await Delete(requestUri, null);
        }
        public async Task Delete(string requestUri, string authentication)
        {
            using HttpClientHandler httpClientHandler = CreateHttpClientHandler();
            using HttpClient httpClient = new HttpClient(httpClientHandler)
            {
                Timeout = TimeSpan.FromMinutes(_httpRepositoryOptions.TimeoutInMinutes)
            };

            using HttpRequestMessage httpRequestMessage = CreateHttpRequestMessage(HttpMethod.Delete, requestUri, authentication);
            using HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            // The body is read before the status check, so any failing status, not only 400 or
            // 500, reports the server's body text as the exception message; on success the body is
            // discarded.
            string contents = await httpResponseMessage.Content.ReadAsStringAsync();

            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                throw new IgniteException(contents);
            }

            return;
        }

        public async Task<byte[]> Get(string requestUri)
        {
            return await Get(requestUri, null);
        }
        public async Task<byte[]> Get(string requestUri, string authentication)
        {
            using HttpClientHandler httpClientHandler = CreateHttpClientHandler();
            using HttpClient httpClient = new HttpClient(httpClientHandler)
            {
                Timeout = TimeSpan.FromMinutes(_httpRepositoryOptions.TimeoutInMinutes)
            };

            using HttpRequestMessage httpRequestMessage = CreateHttpRequestMessage(HttpMethod.Get, requestUri, authentication);
            using HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            // Unlike the other methods, any failing status here reports only the reason phrase,
            // never the response body.
            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                throw new IgniteException(httpResponseMessage.ReasonPhrase);
            }

            return await httpResponseMessage.Content.ReadAsByteArrayAsync();
        }

        public async Task<TResponse> Get<TResponse>(string requestUri)
        {
            return await Get<TResponse>(requestUri, null);
        }
        public async Task<TResponse> Get<TResponse>(string requestUri, string authentication)
        {
            using HttpClientHandler httpClientHandler = CreateHttpClientHandler();
            using HttpClient httpClient = new HttpClient(httpClientHandler)
            {
                Timeout = TimeSpan.FromMinutes(_httpRepositoryOptions.TimeoutInMinutes)
            };

            using HttpRequestMessage httpRequestMessage = CreateHttpRequestMessage(HttpMethod.Get, requestUri, authentication);
            using HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);

            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                // Only 400 and 500 responses put their body text into the exception; any other
                // failing status, such as 404, falls back to the reason phrase.
                if (httpResponseMessage.StatusCode == HttpStatusCode.BadRequest ||
                    httpResponseMessage.StatusCode == HttpStatusCode.InternalServerError)
                {
                    string errorContents = await httpResponseMessage.Content.ReadAsStringAsync();
                    throw new IgniteException(errorContents);
                }

                throw new IgniteException(httpResponseMessage.ReasonPhrase);
            }

            string contents = await httpResponseMessage.Content.ReadAsStringAsync();
            // The body is deserialized whatever its content type, so a non-JSON body makes
            // Json.NET throw here.
            return JsonConvert.DeserializeObject<TResponse>(contents);
        }

        public async Task<TResponse> Patch<TRequest, TResponse>(string requestUri, TRequest request)
        {
            return await Patch<TRequest, TResponse>(requestUri, null, request);
        }
        public async Task<TResponse> Patch<TRequest, TResponse>(string requestUri, string authentication, TRequest request)
        {
            // PATCH is built from its method name string and then takes the same retrying JSON
            // path as POST and PUT.
            return await Send<TRequest, TResponse>(new HttpMethod("PATCH"), requestUri, authentication, request);
        }

        public async Task<byte[]> Post<TRequest>(string requestUri, TRequest request)
        {
            return await Post(requestUri, null, request);
        }
        public async Task<byte[]> Post<TRequest>(string requestUri, string authentication, TRequest request)
        {
            // This overload returns the raw response bytes, with no JSON handling of the response.
            return await Send(HttpMethod.Post, requestUri, authentication, request);
        }

        public async Task<TResponse> Post<TRequest, TResponse>(string requestUri, TRequest request)
        {
            return await Post<TRequest, TResponse>(requestUri, null, request);
        }
        public async Task<TResponse> Post<TRequest, TResponse>(string requestUri, string authentication, TRequest request)
        {
            return await Send<TRequest, TResponse>(HttpMethod.Post, requestUri, authentication, request);
        }

        public async Task<TResponse> Put<TRequest, TResponse>(string requestUri, TRequest request)
        {
            return await Put<TRequest, TResponse>(requestUri, null, request);
        }
        public async Task<TResponse> Put<TRequest, TResponse>(string requestUri, string authentication, TRequest request)
        {
            return await Send<TRequest, TResponse>(HttpMethod.Put, requestUri, authentication, request);
        }

        private HttpClientHandler CreateHttpClientHandler()
        {
            HttpClientHandler httpClientHandler = new HttpClientHandler();

            System.Security.Cryptography.X509Certificates.X509Certificate2 clientCertificate = _httpRepositoryOptions.ClientCertificate;
            // With ClientCertificateFileAsXarrHeader false the certificate goes into the TLS
            // handshake; with it true this is skipped and CreateHttpRequestMessage sends the
            // thumbprint as a header instead, so a certificate is presented one way or the other,
            // never both.
            if (clientCertificate != null && !_httpRepositoryOptions.ClientCertificateFileAsXarrHeader)
            {
                httpClientHandler.ClientCertificates.Add(clientCertificate);
                // Manual makes the handler offer the certificates placed in ClientCertificates
                // instead of choosing one itself.
                httpClientHandler.ClientCertificateOptions = ClientCertificateOption.Manual;
            }

            return httpClientHandler;
        }
        private HttpRequestMessage CreateHttpRequestMessage(HttpMethod httpMethod, string requestUri, string authentication)
        {
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpMethod, requestUri);

            // The value becomes the whole Authorization header, so callers pass scheme and
            // credentials together, for example "Bearer abc"; null or empty adds no header.
            if (!string.IsNullOrEmpty(authentication))
            {
                httpRequestMessage.Headers.Add("Authorization", authentication);
            }
            // Each read of ClientCertificate loads the certificate again from the embedded
            // resource, so this check and the Thumbprint read below build two separate certificate
            // objects.
            if (_httpRepositoryOptions.ClientCertificate != null && _httpRepositoryOptions.ClientCertificateFileAsXarrHeader)
            {
                httpRequestMessage.Headers.Add("X-ARR-ClientCert", _httpRepositoryOptions.ClientCertificate.Thumbprint);
            }

            if (!string.IsNullOrWhiteSpace(requestUri) &&
                _httpRepositoryOptions.ProtectedUrls != null &&
                _httpRepositoryOptions.ProtectedUrls.Any(x => requestUri.Contains(x)))
            {
                // The external IP text is fetched synchronously on every matching request, before
                // the request itself is sent, and passed through EncryptionHelper.EncryptString
                // into the TL-Key header.
                string ipAddress = new System.Net.WebClient().DownloadString(_httpRepositoryOptions.ExternalIpAddressProviderUrl);
                string ipAddressEncrypted = EncryptionHelper.EncryptString(ipAddress);

                httpRequestMessage.Headers.Add("TL-Key", ipAddressEncrypted);
            }

            double timezoneOffset = System.TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes;
            // The offset is negated so it counts minutes from local time to UTC: at UTC+2
            // GetUtcOffset gives 120 and the header carries -120, at UTC-5 it carries 300, and
            // zero stays 0.
            timezoneOffset = (timezoneOffset != 0) ? (timezoneOffset * -1) : timezoneOffset;

            httpRequestMessage.Headers.Add("Time-Zone-Offset", timezoneOffset.ToString());

            return httpRequestMessage;
        }
        private async Task<TResponse> Send<TRequest, TResponse>(HttpMethod httpMethod, string requestUri, string authentication, TRequest request)
        {
            using HttpClientHandler httpClientHandler = CreateHttpClientHandler();
            using HttpClient httpClient = new HttpClient(httpClientHandler)
            {
                Timeout = TimeSpan.FromMinutes(_httpRepositoryOptions.TimeoutInMinutes)
            };

            // Timeouts and transient network failures are retried, and attempts are spaced evenly.
            // MaxRetryAttempts of 0 means a single attempt.
            AsyncRetryPolicy retryPolicy = Policy
                .Handle<HttpRequestException>()
                .Or<TaskCanceledException>()
                .WaitAndRetryAsync(_httpRepositoryOptions.MaxRetryAttempts, i => TimeSpan.FromSeconds(_httpRepositoryOptions.PauseBetweenFailuresInSeconds));

            // A placeholder so the variable is assigned before the lambda runs; each attempt
            // overwrites it, and if every attempt throws, ExecuteAsync rethrows the last exception
            // and this value is never examined.
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage();

            // Only exceptions are retried: SendAsync returns non-success statuses as ordinary
            // responses, so a 500 ends the loop and is handled below. With MaxRetryAttempts 3 and
            // PauseBetweenFailuresInSeconds 5 there are up to four attempts and 15 seconds of
            // waiting in between.
            await retryPolicy.ExecuteAsync(async () =>
            {
                // A new HttpRequestMessage is built for every attempt.
                using HttpRequestMessage httpRequestMessage = CreateHttpRequestMessage(httpMethod, requestUri, authentication);

                // The body is serialized again for each attempt because the content belongs to
                // that attempt's message, which is disposed afterwards; a null request sends no
                // body at all.
                if (request != null)
                {
                    string serializedRequestBody = JsonConvert.SerializeObject(request);
                    httpRequestMessage.Content = new StringContent(serializedRequestBody, Encoding.UTF8, "application/json");
                }

                httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);
            });
            using HttpResponseMessage sentResponseMessage = httpResponseMessage;

            // The alias declared just above disposes the final attempt's response when the method
            // returns, while the checks here keep reading it through the original variable.
            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                // 400 and 500 bodies become the exception message, and every other failing status
                // uses the reason phrase.
                if (httpResponseMessage.StatusCode == HttpStatusCode.BadRequest ||
                    httpResponseMessage.StatusCode == HttpStatusCode.InternalServerError)
                {
                    string errorContents = await httpResponseMessage.Content.ReadAsStringAsync();
                    throw new IgniteException(errorContents);
                }

                throw new IgniteException(httpResponseMessage.ReasonPhrase);
            }

            string contents = await httpResponseMessage.Content.ReadAsStringAsync();

            // MediaType excludes parameters, so "application/json; charset=utf-8" still
            // deserializes; any other type, or a response without a Content-Type header, returns
            // default(TResponse) after the body has been read and dropped.
            if (httpResponseMessage.Content.Headers != null &&
                httpResponseMessage.Content.Headers.ContentType != null &&
                httpResponseMessage.Content.Headers.ContentType.MediaType == "application/json")
            {
                return JsonConvert.DeserializeObject<TResponse>(contents);
            }
            else
            {
                return default(TResponse);
            }
        }
        private async Task<byte[]> Send<TRequest>(HttpMethod httpMethod, string requestUri, string authentication, TRequest request)
        {
            using HttpClientHandler httpClientHandler = CreateHttpClientHandler();
            using HttpClient httpClient = new HttpClient(httpClientHandler)
            {
                Timeout = TimeSpan.FromMinutes(_httpRepositoryOptions.TimeoutInMinutes)
            };

            // Retry and error handling match the JSON Send above; only the way the result is
            // returned differs.
            AsyncRetryPolicy retryPolicy = Policy
                .Handle<HttpRequestException>()
                .Or<TaskCanceledException>()
                .WaitAndRetryAsync(_httpRepositoryOptions.MaxRetryAttempts, i => TimeSpan.FromSeconds(_httpRepositoryOptions.PauseBetweenFailuresInSeconds));

            HttpResponseMessage httpResponseMessage = new HttpResponseMessage();

            await retryPolicy.ExecuteAsync(async () =>
            {
                using HttpRequestMessage httpRequestMessage = CreateHttpRequestMessage(httpMethod, requestUri, authentication);

                if (request != null)
                {
                    string serializedRequestBody = JsonConvert.SerializeObject(request);
                    httpRequestMessage.Content = new StringContent(serializedRequestBody, Encoding.UTF8, "application/json");
                }

                httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);
            });
            using HttpResponseMessage sentResponseMessage = httpResponseMessage;

            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                if (httpResponseMessage.StatusCode == HttpStatusCode.BadRequest ||
                    httpResponseMessage.StatusCode == HttpStatusCode.InternalServerError)
                {
                    string errorContents = await httpResponseMessage.Content.ReadAsStringAsync();
                    throw new IgniteException(errorContents);
                }

                throw new IgniteException(httpResponseMessage.ReasonPhrase);
            }

            // Bytes are returned as received, whatever the content type, and an empty body gives
            // an empty array.
            return await httpResponseMessage.Content.ReadAsByteArrayAsync();
        }
    }
}
