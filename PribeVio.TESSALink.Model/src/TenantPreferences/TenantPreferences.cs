/*
 * Holds a tenant's preferences as a domain entity mapped to JSON: culture, due-date calculation,
 * fetch limit, report paging flags, certificate options, custom features, measurement preferences
 * and frac log dropdown lists. The constructor is internal, so code outside the assembly creates
 * instances through the two CreateNew factories and changes them through Update or the public
 * properties. The factories and Update chain Set methods that each return the same instance. Most
 * properties write through SetProperty from the base entity, while FracLogPreferences assigns its
 * field directly. Culture and Language share one field, so whichever is set last wins.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Custom;
using PribeVio.TESSALink.Model.UserPreferences;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PribeVio.TESSALink.Model.TenantPreferences
{
    [SynchronizationMetadata()]
    public class TenantPreferences : DomainEntity, ITenantPreferences
    {
        internal TenantPreferences()
        {

        }

        [JsonProperty("fracLogPreferences")]
        public FracLogPreferences FracLogPreferences
        {
            get { return _fracLogPreferences; }
            set { _fracLogPreferences = value; }
        }

        
        [JsonProperty("allowCertCheckUsersToDownloadCertificates")]
        public bool AllowCertCheckUsersToDownloadCertificates
        {
            get { return _allowCertCheckUsersToDownloadCertificates; }
            set { SetProperty(ref _allowCertCheckUsersToDownloadCertificates, value); }
        }

        [JsonProperty("certificateType")]
        public CertificateType CertificateType
        {
            get { return _certificateType; }
            set { SetProperty(ref _certificateType, value); }
        }

        [JsonProperty("culture")]
        public string Culture
        {
            get { return _culture; }
            set { SetProperty(ref _culture, value); }
        }

        [JsonProperty("customCertificateCode")]
        public string CustomCertificateCode
        {
            get { return _customCertificateCode; }
            set { SetProperty(ref _customCertificateCode, value); }
        }

        [JsonProperty("customFeatures")]
        public CustomFeatureType[] CustomFeatures
        {
            get { return _customFeatures; }
            set { SetProperty(ref _customFeatures, value); }
        }

        [JsonProperty("dueDateCalculationType")]
        public DueDateCalculationType DueDateCalculationType
        {
            get { return _dueDateCalculationType; }
            set { SetProperty(ref _dueDateCalculationType, value); }
        }

        /// <summary>
        /// Reads and writes the same _culture field as Culture, so both properties always hold one
        /// value, which the JSON carries under two names.
        /// </summary>
        [JsonProperty("language")]
        public string Language
        {
            get { return _culture; }
            set { SetProperty(ref _culture, value); }
        }

        [JsonProperty("maximumFetchedRecords")]
        public int MaximumFetchedRecords
        {
            get { return _maximumFetchedRecords; }
            set { SetProperty(ref _maximumFetchedRecords, value); }
        }

        /// <summary>
        /// Required for validation, yet CreateNew stores whatever array it is given, null included,
        /// and Update never changes it.
        /// </summary>
        [JsonProperty("measurementPreferences"), Required]
        public MeasurementPreference[] MeasurementPreferences
        {
            get { return _measurementPreferences; }
            set { SetProperty(ref _measurementPreferences, value); }
        }

        [JsonProperty("showReportPageNumber")]
        public bool ShowReportPageNumber
        {
            get { return _showReportPageNumber; }
            set { SetProperty(ref _showReportPageNumber, value); }
        }

        [JsonProperty("showReportTotalPages")]
        public bool ShowReportTotalPages
        {
            get { return _showReportTotalPages; }
            set { SetProperty(ref _showReportTotalPages, value); }
        }

        /// <summary>
        /// Required and declared as a reference to a Tenant entity; only the factories set it,
        /// since Update leaves it unchanged.
        /// </summary>
        [JsonProperty("tenantId"), Required, ReferencedDomainEntity(typeof(Tenants.Tenant))]
        public string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        /// <summary>
        /// Copies another preferences object into a new entity bound to tenantId. CustomFeatures
        /// goes through SetCustomFeatures, which turns null into an empty array. Language needs no
        /// separate copy because it is Culture. CustomCertificateCode and
        /// AllowCertCheckUsersToDownloadCertificates are not copied and stay null and false. A null
        /// tenantPreferences throws NullReferenceException at the first property read.
        /// </summary>
        public static TenantPreferences CreateNew(string tenantId, ITenantPreferences tenantPreferences)
        {
            return new TenantPreferences().SetMeasurementPreferences(tenantPreferences.MeasurementPreferences)
                .SetDueDateCalculationType(tenantPreferences.DueDateCalculationType)
                .SetCulture(tenantPreferences.Culture)
                .SetTenantId(tenantId)
                .SetMaximumFetchedRecords(tenantPreferences.MaximumFetchedRecords)
                .SetShowReportPageNumber(tenantPreferences.ShowReportPageNumber)
                .SetShowReportTotalPages(tenantPreferences.ShowReportTotalPages)
                .SetCertificateType(tenantPreferences.CertificateType)
                .SetCustomFeatures(tenantPreferences.CustomFeatures)
                .SetFracLogPreferences(tenantPreferences.FracLogPreferences);
        }

        /// <summary>
        /// Builds preferences from explicit values. SetLanguage runs after SetCulture on the shared
        /// field, so language is what is stored: culture "en-US" with language "fr" leaves both
        /// properties "fr". CustomFeatures is never set and stays null, which HasCustomFeature
        /// treats as no features. The download permission is always false.
        /// </summary>
        public static TenantPreferences CreateNew(string tenantId, MeasurementPreference[] measurementPreferences, string culture, DueDateCalculationType dueDateCalculationType, string language, int maximumFetchedRecords, bool showReportPageNumber, bool showReportTotalPages, CertificateType certificateType, FracLogPreferences fracLogPreferences)
        {
            return new TenantPreferences().SetMeasurementPreferences(measurementPreferences)
                .SetCulture(culture)
                .SetDueDateCalculationType(dueDateCalculationType)
                .SetTenantId(tenantId)
                .SetLanguage(language)
                .SetMaximumFetchedRecords(maximumFetchedRecords)
                .SetShowReportPageNumber(showReportPageNumber)
                .SetShowReportTotalPages(showReportTotalPages)
                .SetCertificateType(certificateType)
                .SetAllowCertCheckUsersToDownloadCertificates(false)
                .SetFracLogPreferences(fracLogPreferences);
        }

        /// <summary>
        /// Returns false for a null feature list; otherwise returns true when any entry equals the
        /// requested value. Duplicate entries make no difference.
        /// </summary>
        public bool HasCustomFeature(CustomFeatureType customFeature)
        {
            if (CustomFeatures == null)
            {
                return false;
            }
            return CustomFeatures.Any(n => n == customFeature);
        }
        
        public TenantPreferences SetAllowCertCheckUsersToDownloadCertificates(bool allowCertCheckUsersToDownloadCertificates)
        {
            AllowCertCheckUsersToDownloadCertificates = allowCertCheckUsersToDownloadCertificates;
            return this;
        }

        public TenantPreferences SetCulture(string culture)
        {
            this.Culture = culture;
            return this;
        }

        public TenantPreferences SetDueDateCalculationType(DueDateCalculationType dueDateCalculationType)
        {
            this.DueDateCalculationType = dueDateCalculationType;
            return this;
        }

        public TenantPreferences SetLanguage(string language)
        {
            this.Language = language;
            return this;
        }

        public TenantPreferences SetMaximumFetchedRecords(int maximumFetchedRecords)
        {
            MaximumFetchedRecords = maximumFetchedRecords;
            return this;
        }

        public TenantPreferences SetShowReportPageNumber(bool showReportPageNumber)
        {
            ShowReportPageNumber = showReportPageNumber;
            return this;
        }

        public TenantPreferences SetShowReportTotalPages(bool showReportTotalPages)
        {
            ShowReportTotalPages = showReportTotalPages;
            return this;
        }

        /// <summary>
        /// Overwrites the editable settings from another preferences object and returns this
        /// entity; a null argument throws TESSALinkException. TenantId, MeasurementPreferences,
        /// CustomFeatures and CustomCertificateCode keep their values. Culture is set before
        /// Language, so the incoming Language is what remains in the shared field.
        /// </summary>
        public TenantPreferences Update(ITenantPreferences tenantPreferences)
        {
            if (tenantPreferences == null)
            {
                throw new TESSALinkException(nameof(tenantPreferences));
            }

            return SetCulture(tenantPreferences.Culture)
                .SetDueDateCalculationType(tenantPreferences.DueDateCalculationType)
                .SetLanguage(tenantPreferences.Language)
                .SetMaximumFetchedRecords(tenantPreferences.MaximumFetchedRecords)
                .SetShowReportPageNumber(tenantPreferences.ShowReportPageNumber)
                .SetShowReportTotalPages(tenantPreferences.ShowReportTotalPages)
                .SetCertificateType(tenantPreferences.CertificateType)
                .SetAllowCertCheckUsersToDownloadCertificates(tenantPreferences.AllowCertCheckUsersToDownloadCertificates).SetFracLogPreferences(tenantPreferences.FracLogPreferences);
        }

        /// <summary>
        /// Unlike the setters above, these are private and called only by CreateNew and Update,
        /// although the public properties still allow direct assignment.
        /// </summary>
        private TenantPreferences SetCertificateType(CertificateType certificateType)
        {
            CertificateType = certificateType;
            return this;
        }

        private TenantPreferences SetCustomFeatures(CustomFeatureType[] customFeatures)
        {
            // Null becomes an empty array, so after the interface-based CreateNew, CustomFeatures
            // holds no features instead of null.
            this.CustomFeatures = customFeatures == null ? new CustomFeatureType[] { } : customFeatures;
            return this;
        }

        private TenantPreferences SetMeasurementPreferences(MeasurementPreference[] measurementPreferences)
        {
            this.MeasurementPreferences = measurementPreferences;
            return this;
        }

        private TenantPreferences SetTenantId(string tenantId)
        {
            this.TenantId = tenantId;
            return this;
        }

        private TenantPreferences SetFracLogPreferences(FracLogPreferences fracLogPreferences)
        {
            FracLogPreferences = fracLogPreferences;
            return this;
        }

        private bool _allowCertCheckUsersToDownloadCertificates;
        private CertificateType _certificateType;
        private string _culture;
        private string _customCertificateCode;
        private CustomFeatureType[] _customFeatures;
        private DueDateCalculationType _dueDateCalculationType;
        private int _maximumFetchedRecords;
        private MeasurementPreference[] _measurementPreferences;
        private bool _showReportPageNumber;
        private bool _showReportTotalPages;
        private string _tenantId;
        private FracLogPreferences _fracLogPreferences;
    }
}
