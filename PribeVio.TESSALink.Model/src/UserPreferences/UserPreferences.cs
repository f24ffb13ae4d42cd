/*
 * Stores one user's settings within a tenant as a synchronized domain entity: culture and
 * language, measurement and date formats, photo resolution, location accuracy, three workflow
 * flags and selective synchronization options. Outside this assembly, instances come from the two
 * CreateNew factories. One factory copies another IUserPreferences under a given tenant; the other
 * assembles values from arguments with defaults. Changes go through Update or the public fluent
 * setters, each of which assigns one property through SetProperty and returns the same object so
 * calls chain. The fluent setters for tenant, user and photo resolution are private, so outside
 * code changes those values only through the properties.
 */
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Domain.Synchronization;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.UserPreferences
{
    [SynchronizationMetadata]
    public class UserPreferences : DomainEntity, IUserPreferences
    {
        private bool _autoCopyLastOrderNumberAndPONumber;
        private string _culture;
        private DateFormatPreference _dateFormatPreference;
        private DueDateCalculationType _dueDateCalculationType;
        private IgniteGeolocationAccuracy? _geolocationAccuracy;
        private string _language;
        private int _maximumFetchedRecords;
        private MeasurementPreference[] _measurementPreferences;
        private PhotoResolution _photoResolution;
        private bool _previewCertAsDefault;
        private bool _rememberLastOwnerAndLocation;
        /// <summary>
        /// Starts as a fresh options object, but both factories and Update overwrite it with the
        /// source's value, which can be null.
        /// </summary>
        private ApplicationSpecificSelectiveSynchronizationOptions _synchronizationOptions = new ApplicationSpecificSelectiveSynchronizationOptions();
        private string _tenantId;
        private string _userId;

        internal UserPreferences() { }

        [JsonProperty("autoCopyLastOrderNumberAndPONumber")]
        public bool AutoCopyLastOrderNumberAndPONumber
        {
            get { return _autoCopyLastOrderNumberAndPONumber; }
            set { SetProperty(ref _autoCopyLastOrderNumberAndPONumber, value); }
        }

        [JsonProperty("culture")]
        public string Culture
        {
            get { return _culture; }
            set { SetProperty(ref _culture, value); }
        }

        [JsonProperty("dateFormatPreference")]
        public DateFormatPreference DateFormatPreference
        {
            get { return _dateFormatPreference; }
            set { SetProperty(ref _dateFormatPreference, value); }
        }


        /// <summary>
        /// Left out of JSON. Neither factory nor Update sets it, so it keeps its enum default
        /// unless SetDueDateCalculationType is called.
        /// </summary>
        [JsonIgnore]
        public DueDateCalculationType DueDateCalculationType
        {
            get { return _dueDateCalculationType; }
            set { SetProperty(ref _dueDateCalculationType, value); }
        }

        /// <summary>
        /// Nullable: the copying factory and Update pass a null source value through, while the
        /// argument-based factory always supplies one, High by default.
        /// </summary>
        [JsonProperty("geolocationAccuracy")]
        public IgniteGeolocationAccuracy? GeolocationAccuracy
        {
            get { return _geolocationAccuracy; }
            set { SetProperty(ref _geolocationAccuracy, value); }
        }

        [JsonProperty("language")]
        public string Language
        {
            get { return _language; }
            set { SetProperty(ref _language, value); }
        }

        /// <summary>
        /// Also left out of JSON. Only the argument-based factory sets it, to 1000, so a copy made
        /// by the other factory holds 0.
        /// </summary>
        [JsonIgnore]
        public int MaximumFetchedRecords
        {
            get { return _maximumFetchedRecords; }
            set { SetProperty(ref _maximumFetchedRecords, value); }
        }

        /// <summary>
        /// Required, yet Update leaves it untouched; it is set only at creation or through
        /// SetMeasurementPreferences.
        /// </summary>
        [Required]
        [JsonProperty("measurementPreferences")]
        public MeasurementPreference[] MeasurementPreferences
        {
            get { return _measurementPreferences; }
            set { SetProperty(ref _measurementPreferences, value); }
        }

        [JsonProperty("photoResolution")]
        public PhotoResolution PhotoResolution
        {
            get { return _photoResolution; }
            set { SetProperty(ref _photoResolution, value); }
        }

        [JsonProperty("previewCertAsDefault")]
        public bool PreviewCertAsDefault
        {
            get { return _previewCertAsDefault; }
            set { SetProperty(ref _previewCertAsDefault, value); }
        }

        [JsonProperty("rememberLastOwnerAndLocation")]
        public bool RememberLastOwnerAndLocation
        {
            get { return _rememberLastOwnerAndLocation; }
            set { SetProperty(ref _rememberLastOwnerAndLocation, value); }
        }

        [JsonProperty("synchronizationOptions")]
        public ApplicationSpecificSelectiveSynchronizationOptions SynchronizationOptions
        {
            get { return _synchronizationOptions; }
            set { SetProperty(ref _synchronizationOptions, value); }
        }

        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenants.Tenant))]
        public string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        [Required]
        [JsonProperty("userId")]
        [ReferencedDomainEntity(typeof(Users.User))]
        public string UserId
        {
            get { return _userId; }
            set { SetProperty(ref _userId, value); }
        }

        public static UserPreferences CreateNew(string tenantId, IUserPreferences userPreferences)
        {
            // The tenantId argument is used in place of userPreferences.TenantId, and Language is
            // copied on its own rather than from Culture. MaximumFetchedRecords and
            // DueDateCalculationType are not copied. A null userPreferences throws
            // NullReferenceException at the first read.
            UserPreferences userPreferencesPlatformSpecific = new UserPreferences()
                .SetCulture(userPreferences.Culture)
                .SetAutoCopyLastOrderNumberAndPONumber(userPreferences.AutoCopyLastOrderNumberAndPONumber)
                .SetRememberLastOwnerAndLocation(userPreferences.RememberLastOwnerAndLocation)
                .SetPreviewCertAsDefault(userPreferences.PreviewCertAsDefault)
                .SetMeasurementPreferences(userPreferences.MeasurementPreferences)
                .SetLanguage(userPreferences.Language)
                .SetUserId(userPreferences.UserId)
                .SetTenantId(tenantId)
                .SetDateFormat(userPreferences.DateFormatPreference)
                .SetPhotoResolution(userPreferences.PhotoResolution)
                .SetGeolocationAccuracy(userPreferences.GeolocationAccuracy);

            // Assigned after the chain because no fluent setter exists for synchronization
            // options.
            userPreferencesPlatformSpecific.SynchronizationOptions = userPreferences.SynchronizationOptions;

            return userPreferencesPlatformSpecific;
        }

        /// <summary>
        /// Language is set from culture, so both start equal. Passing null for the synchronization
        /// options replaces the default instance with null. Photo resolution defaults to Medium and
        /// location accuracy to High.
        /// </summary>
        public static UserPreferences CreateNew(
            string tenantId,
            string userId,
            MeasurementPreference[] measurementPreference,
            string culture,
            bool autoCopyLastOrderNumberAndPONumber,
            bool rememberLastOwnerAndLocation,
            bool previewCertAsDefault,
            ApplicationSpecificSelectiveSynchronizationOptions applicationSpecificSelectiveSynchronizationOptions = null,
            DateFormatPreference dateFormatPreference = null,
            PhotoResolution photoResolution = PhotoResolution.Medium,
            IgniteGeolocationAccuracy geolocationAccuracy = IgniteGeolocationAccuracy.High)
        {
            // The fetch limit is fixed at 1000 here rather than taken from an argument. A null
            // dateFormatPreference is stored as null.
            UserPreferences userPreferencesPlatformSpecific = new UserPreferences()
                .SetMeasurementPreferences(measurementPreference)
                .SetCulture(culture)
                .SetAutoCopyLastOrderNumberAndPONumber(autoCopyLastOrderNumberAndPONumber)
                .SetRememberLastOwnerAndLocation(rememberLastOwnerAndLocation)
                .SetPreviewCertAsDefault(previewCertAsDefault)
                .SetLanguage(culture)
                .SetUserId(userId)
                .SetTenantId(tenantId)
                .SetMaximumFetchedRecords(1000)
                .SetDateFormat(dateFormatPreference)
                .SetPhotoResolution(photoResolution)
                .SetGeolocationAccuracy(geolocationAccuracy);

            userPreferencesPlatformSpecific.SynchronizationOptions = applicationSpecificSelectiveSynchronizationOptions;

            return userPreferencesPlatformSpecific;
        }

        public UserPreferences SetAutoCopyLastOrderNumberAndPONumber(bool autoCopyLastOrderNumberAndPONumber)
        {
            AutoCopyLastOrderNumberAndPONumber = autoCopyLastOrderNumberAndPONumber;
            return this;
        }

        /// <summary>
        /// Sets only Culture. Language is separate and must be changed with SetLanguage, except in
        /// the argument-based factory, which feeds culture to both.
        /// </summary>
        public UserPreferences SetCulture(string culture)
        {
            Culture = culture;
            return this;
        }

        public UserPreferences SetDateFormat(DateFormatPreference dateFormatPreference)
        {
            DateFormatPreference = dateFormatPreference;
            return this;
        }

        /// <summary>
        /// The only place this class sets DueDateCalculationType; both factories and Update skip
        /// it.
        /// </summary>
        public UserPreferences SetDueDateCalculationType(DueDateCalculationType dueDateCalculationType)
        {
            DueDateCalculationType = dueDateCalculationType;
            return this;
        }
        public UserPreferences SetLanguage(string language)
        {
            Language = language;
            return this;
        }
        /// <summary>
        /// Stores any int, including zero or negative values, without checks.
        /// </summary>
        public UserPreferences SetMaximumFetchedRecords(int maximumFetchedRecords)
        {
            MaximumFetchedRecords = maximumFetchedRecords;
            return this;
        }

        /// <summary>
        /// Null is accepted and clears the stored accuracy.
        /// </summary>
        public UserPreferences SetGeolocationAccuracy(IgniteGeolocationAccuracy? geolocationAccuracy)
        {
            GeolocationAccuracy = geolocationAccuracy;
            return this;
        }

        public UserPreferences SetMeasurementPreferences(MeasurementPreference[] measurementPreferences)
        {
            MeasurementPreferences = measurementPreferences;
            return this;
        }

        public UserPreferences SetPreviewCertAsDefault(bool previewCertAsDefault)
        {
            PreviewCertAsDefault = previewCertAsDefault;
            return this;
        }
        public UserPreferences SetRememberLastOwnerAndLocation(bool rememberLastOwnerAndLocation)
        {
            RememberLastOwnerAndLocation = rememberLastOwnerAndLocation;
            return this;
        }

        /// <summary>
        /// Copies language, culture, the three flags, photo resolution, date format, accuracy and
        /// synchronization options from the argument. TenantId, UserId, MeasurementPreferences,
        /// MaximumFetchedRecords and DueDateCalculationType keep their current values.
        /// </summary>
        public UserPreferences Update(IUserPreferences userPreferences)
        {
            if (userPreferences == null)
            {
                // Thrown before any field changes, so a null argument leaves this object as it
                // was.
                throw new TESSALinkException(nameof(userPreferences));
            }

            // Set outside the chain since it has no fluent setter. A null source value replaces
            // the current options.
            SynchronizationOptions = userPreferences.SynchronizationOptions;

            return SetLanguage(userPreferences.Language)
            .SetCulture(userPreferences.Culture)
            .SetAutoCopyLastOrderNumberAndPONumber(userPreferences.AutoCopyLastOrderNumberAndPONumber)
            .SetRememberLastOwnerAndLocation(userPreferences.RememberLastOwnerAndLocation)
            .SetPhotoResolution(userPreferences.PhotoResolution)
            .SetPreviewCertAsDefault(userPreferences.PreviewCertAsDefault)
            .SetDateFormat(userPreferences.DateFormatPreference)
            .SetGeolocationAccuracy(userPreferences.GeolocationAccuracy);
        }

        /// <summary>
        /// Private, as are SetTenantId and SetUserId, so only this class uses them in fluent form.
        /// </summary>
        private UserPreferences SetPhotoResolution(PhotoResolution photoResolution)
        {
            PhotoResolution = photoResolution;
            return this;
        }

        private UserPreferences SetTenantId(string tenantId)
        {
            TenantId = tenantId;
            return this;
        }

        private UserPreferences SetUserId(string userId)
        {
            UserId = userId;
            return this;
        }

    }
}
