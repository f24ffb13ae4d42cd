using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.TenantPreferences
{
    /// <summary>
    /// The certificate a tenant issues for a completed inspection.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CertificateType
    {
        /// <summary>
        /// The standard certificate (the completed form's details). First member, so new tenants
        /// created with default(CertificateType) issue it.
        /// </summary>
        [EnumMember(Value = "Default")]
        Default,

        /// <summary>
        /// The iron certification report.
        /// </summary>
        [EnumMember(Value = "Iron")]
        Iron,

        /// <summary>
        /// A tenant-specific report chosen by the tenant preferences' CustomCertificateCode.
        /// </summary>
        [EnumMember(Value = "Custom Certificate")]
        CustomCertificate
    }
}
