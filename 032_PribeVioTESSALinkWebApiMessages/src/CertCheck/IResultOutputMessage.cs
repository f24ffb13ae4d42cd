using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.CertCheck;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.CertCheck
{
    /// <summary>
    /// Response shape of the cert check result.
    /// </summary>
    public interface IResultOutputMessage : IOutputMessage
    {
        byte[] AssetCreatorLogo { get; set; }
        string AssetDescription { get; set; }
        DateTime? AssetExpirationDate { get; set; }
        string AssetId { get; set; }
        byte[] AssetImage { get; set; }
        string AssetLocation { get; set; }
        string AssetNumber { get; set; }
        bool CanDownloadCertificate { get; set; }
        DateTime? CertificationDate { get; set; }
        string Message { get; set; }
        ResultType ResultType { get; set; }
    }
}
