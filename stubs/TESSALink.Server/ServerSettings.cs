// Part of the stand-in for the app's own backend: where the server listens and keeps its data.
using System;
using System.IO;

namespace TESSALink.Server
{
    /// <summary>
    /// What the server needs to start. Values come from the command line
    /// (--name=value) or from TESSALINK_SERVER_* environment variables.
    /// </summary>
    public class ServerSettings
    {
        /// <summary>
        /// host:port the server answers on; also the sign-in "domain" the app is given.
        /// </summary>
        public string Domain { get; set; } = "127.0.0.1:5443";

        public string CertificateFile { get; set; }

        public string CertificateKeyFile { get; set; }

        /// <summary>
        /// Folder holding the server's own local database and issued tokens.
        /// </summary>
        public string DataDirectory { get; set; }

        public string SeedFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "seed.json");

        public string BlobConnectionString { get; set; } = "UseDevelopmentStorage=true";

        public string SyncResultsContainer { get; set; } = "sync-results";

        public string ClientId { get; set; } = "tessalink-mobile";

        public string Audience { get; set; } = "https://127.0.0.1:5443/api";

        /// <summary>
        /// The client secret of the server's own calls to the sign-in service's management API,
        /// new on each start and never handed out.
        /// </summary>
        public string ManagementSecret { get; } = System.Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));

        public int Port
        {
            get
            {
                int colon = Domain.LastIndexOf(':');
                return colon < 0 ? 443 : int.Parse(Domain.Substring(colon + 1));
            }
        }

        public string Issuer => $"https://{Domain}/";

        public string BaseUrl => $"https://{Domain}";

        public static ServerSettings FromArgs(string[] args)
        {
            var settings = new ServerSettings();
            settings.Domain = Read(args, "domain") ?? settings.Domain;
            settings.CertificateFile = Read(args, "cert");
            settings.CertificateKeyFile = Read(args, "key");
            settings.DataDirectory = Read(args, "data") ?? Path.Combine(AppContext.BaseDirectory, "server-data");
            settings.SeedFile = Read(args, "seed") ?? settings.SeedFile;
            settings.BlobConnectionString = Read(args, "blob") ?? settings.BlobConnectionString;
            settings.ClientId = Read(args, "client-id") ?? settings.ClientId;
            settings.Audience = Read(args, "audience") ?? $"https://{settings.Domain}/api";
            return settings;
        }

        private static string Read(string[] args, string name)
        {
            foreach (string arg in args ?? Array.Empty<string>())
            {
                if (arg.StartsWith("--" + name + "=", StringComparison.Ordinal))
                {
                    return arg.Substring(name.Length + 3);
                }
            }

            string value = Environment.GetEnvironmentVariable("TESSALINK_SERVER_" + name.Replace('-', '_').ToUpperInvariant());
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
