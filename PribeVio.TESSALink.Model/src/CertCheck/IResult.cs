/*
 * Settable result of a certificate check for one asset. It carries display data such as images as
 * raw bytes, a message and the ResultType verdict, and it does not extend IAggregateRoot.
 */
using System;

namespace PribeVio.TESSALink.Model.CertCheck
{
    public interface IResult
    {
        byte[] AssetCreatorLogo { get; set; }

        string AssetDescription { get; set; }

        DateTime? AssetExpirationDate { get; set; }

        byte[] AssetImage { get; set; }

        string AssetLocation { get; set; }

        string AssetNumber { get; set; }

        bool CanDownloadCertificate { get; set; }

        DateTime? CertificationDate { get; set; }

        string Message { get; set; }

        ResultType ResultType { get; set; }
    }
}
