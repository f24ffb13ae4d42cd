/*
 * Plain settings holder for blob storage access, with retry values that default to 5 and 10.
 */
namespace PribeVio.Ignite.Repositories.AzureBlobStorage
{
    public class AzureBlobStorageOptions
    {
        public string ConnectionString { get; set; }
        public string GovConnectionString { get; set; }
        public int RetryPolicyDeltaBackOffInSecounds { get; set; } = 5;
        public int RetryPolicyMaxAttempts { get; set; } = 10;
        public bool UseSharedAccessSignature { get; set; }
        /// <summary>
        /// Nullable, so it stays null unless a value is explicitly set.
        /// </summary>
        public int? SharedAccessSignatureExpirationInHours { get; set; }
    }
}
