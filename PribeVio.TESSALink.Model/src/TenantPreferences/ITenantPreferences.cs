using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Custom;
using PribeVio.TESSALink.Model.UserPreferences;

namespace PribeVio.TESSALink.Model.TenantPreferences
{
    /// <summary>
    /// Settings a tenant applies to all its users: units, culture, due date rule, report page
    /// numbering, certificate kind and the custom features switched on.
    /// </summary>
    public interface ITenantPreferences : IAggregateRoot
    {
        bool AllowCertCheckUsersToDownloadCertificates { get; }
        CertificateType CertificateType { get; }
        string Culture { get; }
        string CustomCertificateCode { get; }
        CustomFeatureType[] CustomFeatures { get; }
        DueDateCalculationType DueDateCalculationType { get; }
        FracLogPreferences FracLogPreferences { get; }
        string Language { get; }
        int MaximumFetchedRecords { get; }
        MeasurementPreference[] MeasurementPreferences { get; }
        bool ShowReportPageNumber { get; }
        bool ShowReportTotalPages { get; }

        /// <summary>
        /// True when the feature is in CustomFeatures; a null list enables nothing.
        /// </summary>
        bool HasCustomFeature(CustomFeatureType customFeature);
    }
}
