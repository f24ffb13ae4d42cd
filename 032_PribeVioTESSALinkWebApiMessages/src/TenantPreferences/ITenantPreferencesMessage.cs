using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Custom;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.UserPreferences;

namespace PribeVio.TESSALink.WebApi.Messages.TenantPreferences
{
    /// <summary>
    /// Fields of the tenant preferences message, shared by its input and output forms.
    /// </summary>
    public interface ITenantPreferencesMessage : IMessage
    {
        bool AllowCertCheckUsersToDownloadCertificates { get; set; }
        CertificateType CertificateType { get; set; }
        string Culture { get; set; }
        string CustomCertificateCode { get; set; }
        CustomFeatureType[] CustomFeatures { get; set; }
        DueDateCalculationType DueDateCalculationType { get; set; }
        string Language { get; set; }
        int MaximumFetchedRecords { get; set; }
        MeasurementPreference[] MeasurementPreferences { get; set; }
        FracLogPreferences FracLogPreferences { get; set; }
        bool ShowReportPageNumber { get; set; }
        bool ShowReportTotalPages { get; set; }
        string TenantId { get; set; }
    }
}
