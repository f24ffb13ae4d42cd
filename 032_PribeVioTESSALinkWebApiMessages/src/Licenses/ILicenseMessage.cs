using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Licenses;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Licenses
{
    /// <summary>
    /// Fields of the license message, shared by its input and output forms.
    /// </summary>
    public interface ILicenseMessage : IMessage
    {
        string[] AllowedIPList { get; set; }
        string HardwareId { get; set; }
        DateTime? LastPhoneHome { get; set; }
        LicenseHistoryItem[] LicenseHistoryItems { get; set; }
        string LicenseKey { get; set; }
        string Permission { get; set; }
        string TenantId { get; set; }
        string UserId { get; set; }
    }
}
