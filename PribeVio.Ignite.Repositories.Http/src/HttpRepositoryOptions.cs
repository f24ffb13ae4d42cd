/*
 * Holds the settings bound from the HttpRepositoryOptions configuration section; ClientCertificate
 * is not stored but computed on every read from an embedded resource of the entry assembly.
 */
namespace PribeVio.Ignite.Repositories.Http
{
    using Newtonsoft.Json;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;

    public class HttpRepositoryOptions
    {
        public X509Certificate2 ClientCertificate
        {
            get
            {
                // A missing file name, or a resource that is not found below, yields null, which
                // turns off both ways of presenting a certificate.
                if (string.IsNullOrEmpty(this.ClientCertificateFile))
                    return null;

                Assembly assembly = Assembly.GetEntryAssembly();
                string assemblyName = assembly.GetName().Name;
                // For an entry assembly named App and ClientCertificateFile "client.pfx", the name
                // looked up is "App.Resources.client.pfx".
                string manifestResourceName = $"{assemblyName}.Resources.{this.ClientCertificateFile}";

                string[] manifests = assembly.GetManifestResourceNames();
                if (!manifests.Contains(manifestResourceName))
                    return null;

                Stream stream = assembly.GetManifestResourceStream(manifestResourceName);
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    // Every read builds a new X509Certificate2 from the resource bytes.
                    return new X509Certificate2(ms.ToArray());
                }
            }
        }
        [JsonProperty("clientCertificateFile")]
        public string ClientCertificateFile { get; set; }
        /// <summary>
        /// Defaults to true, so a configured certificate is sent as the X-ARR-ClientCert thumbprint
        /// header unless this is set to false.
        /// </summary>
        [JsonProperty("clientCertificateFileAsXarrHeader")]
        public bool ClientCertificateFileAsXarrHeader { get; set; } = true;
        [JsonProperty("externalIpAddressProviderUrl")]
        public string ExternalIpAddressProviderUrl { get; set; }
        [JsonProperty("maxRetryAttempts")]
        public int MaxRetryAttempts { get; set; }
        [JsonProperty("pauseBetweenFailuresInSeconds")]
        public int PauseBetweenFailuresInSeconds { get; set; }
        [JsonProperty("protectedUrls")]
        public string[] ProtectedUrls { get; set; }
        /// <summary>
        /// Used as HttpClient.Timeout in minutes; the default of 0 gives a zero timeout, which
        /// HttpClient rejects, so configuration must set a positive value.
        /// </summary>
        [JsonProperty("timeoutInMinutes")]
        public int TimeoutInMinutes { get; set; }
    }

}
