/*
 * Holds the per-session user preferences and the last-entered owner, location, order number and PO
 * in memory only. Preferences have private setters and change through the Set methods, several of
 * which also clear caches. Turning off auto-copy drops the order number and PO, turning off
 * remember drops owner and location, and switching owner drops the location. UseConnectedServices
 * starts from the application mode, and changing it also switches that mode. The Get methods
 * marked obsolete only read the matching property.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Collections.Generic;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public class CurrentSessionService : ICurrentSessionService
    {
        private bool _autoCopyLastOrderNumberAndPONumber;
        private IdNameValueObject _cachedLocation;
        private IdNameValueObject _cachedOwner;
        private bool _cachedPreviewCertAsDefault;
        private string _cachedValueOrderNumber;
        private string _cachedValuePO;
        private DateFormatPreference _dateFormatPreference;
        private IgniteGeolocationAccuracy _geolocationAccuracy;
        private string _language;
        private PhotoResolution _photoResolution;
        private bool _rememberLastOwnerAndLocation;
        private bool _useConnectedServices;
        /// <summary>
        /// Starts as an empty set so callers can add to it without a null check; the public setter
        /// can replace it with any set.
        /// </summary>
        private HashSet<string> _pinnedAssets = new HashSet<string>();

        public CurrentSessionService(IApplicationMode applicationMode)
        {
            CurrentApplicationMode = applicationMode ?? throw new TESSALinkException(nameof(applicationMode));
            // Online mode means connected services are used; any other mode starts with them off.
            UseConnectedServices = CurrentApplicationMode.Mode == ApplicationMode.Online;
        }

        public bool AutoCopyLastOrderNumberAndPONumber
        {
            get => _autoCopyLastOrderNumberAndPONumber;
            private set => _autoCopyLastOrderNumberAndPONumber = value;
        }

        public bool CachedPreviewCertAsDefault
        {
            get => _cachedPreviewCertAsDefault;
            private set => _cachedPreviewCertAsDefault = value;
        }

        public IApplicationMode CurrentApplicationMode { get; private set; }

        public DateFormatPreference DateFormatPreference
        {
            get
            {
                // With no preference set, each read returns a new default object with "M/d/yyyy"
                // for both formats. Changes made to that object are not kept, so use
                // SetDateFormatPreference.
                return _dateFormatPreference ?? new DateFormatPreference()
                {
                    GeneralDateFormat = "M/d/yyyy",
                    KendoDateFormat = "M/d/yyyy"
                };
            }
            private set => _dateFormatPreference = value;
        }

        public IgniteGeolocationAccuracy GeolocationAccuracy
        {
            get => _geolocationAccuracy;
            private set => _geolocationAccuracy = value;
        }

        public string Language
        {
            get => _language;
            private set => _language = value;
        }

        public PhotoResolution PhotoResolution
        {
            get => _photoResolution;
            private set => _photoResolution = value;
        }

        public HashSet<string> PinnedAssets
        {
            get => _pinnedAssets;
            set => _pinnedAssets = value;
        }

        public bool RememberLastOwnerAndLocation
        {
            get => _rememberLastOwnerAndLocation;
            set => _rememberLastOwnerAndLocation = value;
        }

        public bool UseConnectedServices
        {
            get => _useConnectedServices;
            private set => _useConnectedServices = value;
        }

        [Obsolete("Use public property instead")]
        public bool GetAutoCopyLastOrderNumberAndPONumber()
        {
            return AutoCopyLastOrderNumberAndPONumber;
        }

        public IdNameValueObject GetCachedLocation()
        {
            return _cachedLocation;
        }

        public string GetCachedOrderNumber()
        {
            return _cachedValueOrderNumber;
        }

        public IdNameValueObject GetCachedOwner()
        {
            return _cachedOwner;
        }

        public string GetCachedPO()
        {
            return _cachedValuePO;
        }

        [Obsolete("Use public property instead")]
        public bool GetCachedPreviewCertAsDefault()
        {
            return CachedPreviewCertAsDefault;
        }

        [Obsolete("Use public property instead")]
        public DateFormatPreference GetDateFormatPreference()
        {
            return DateFormatPreference;
        }

        [Obsolete("Use public property instead")]
        public IgniteGeolocationAccuracy GetGeolocationAccuracy()
        {
            return GeolocationAccuracy;
        }

        [Obsolete("Use public property instead")]
        public PhotoResolution GetPhotoResolution()
        {
            return PhotoResolution;
        }

        [Obsolete("Use public property instead")] 
        public bool GetRememberLastOwnerAndLocation()
        {
            return RememberLastOwnerAndLocation;
        }

        [Obsolete("Use public property instead")]
        public bool GetUseConnectedServices()
        {
            return UseConnectedServices;
        }

        /// <summary>
        /// Turning the option off clears the cached order number and PO, so stale values are not
        /// copied when it is turned back on. Turning it on keeps the current cache.
        /// </summary>
        public void SetAutoCopyLastOrderNumberAndPONumber(bool autoCopyLastOrderNumberAndPONumber)
        {
            AutoCopyLastOrderNumberAndPONumber = autoCopyLastOrderNumberAndPONumber;

            if (!autoCopyLastOrderNumberAndPONumber)
            {
                _cachedValueOrderNumber = null;
                _cachedValuePO = null;
            }
        }

        public void SetDateFormatPreference(DateFormatPreference _dateFormatPreference)
        {
            DateFormatPreference = _dateFormatPreference;
        }

        public void SetGeolocationAccuracy(IgniteGeolocationAccuracy _geolocationAccuracy)
        {
            GeolocationAccuracy = _geolocationAccuracy;
        }

        public void SetLanguage(string language)
        {
            Language = language;
        }

        public void SetLocationCache(IdNameValueObject location)
        {
            _cachedLocation = location;
        }

        public void SetOrderNumberCache(string orderNumber)
        {
            _cachedValueOrderNumber = orderNumber;
        }

        /// <summary>
        /// Example: caching owner A and then owner B clears the location, while setting A again
        /// after A keeps it. Moving to or from null also counts as a change, since the comparison
        /// is !=.
        /// </summary>
        public void SetOwnerCache(IdNameValueObject owner)
        {
            if (_cachedOwner != owner)
            {
                _cachedLocation = null; //resetting location to avoid cross-tenant location cache
            }

            _cachedOwner = owner;
        }

        public void SetPhotoResolution(PhotoResolution _photoResolution)
        {
            PhotoResolution = _photoResolution;
        }

        public void SetPOCache(string PO)
        {
            _cachedValuePO = PO;
        }

        public void SetPreviewCertAsDefault(bool previewCertAsDefault)
        {
            CachedPreviewCertAsDefault = previewCertAsDefault;
        }

        /// <summary>
        /// Turning the option off clears both the owner and location caches; turning it back on
        /// does not restore them.
        /// </summary>
        public void SetRememberLastOwnerAndLocation(bool _rememberLastOwnerAndLocation)
        {
            RememberLastOwnerAndLocation = _rememberLastOwnerAndLocation;

            if (!_rememberLastOwnerAndLocation)
            {
                _cachedOwner = null;
                _cachedLocation = null;
            }
        }

        /// <summary>
        /// The application mode changes first, so if ChangeMode throws, UseConnectedServices keeps
        /// its old value.
        /// </summary>
        public void SetUseConnectedServices(bool useConnectedServices)
        {
            CurrentApplicationMode.ChangeMode(useConnectedServices ? ApplicationMode.Online : ApplicationMode.Offline);
            UseConnectedServices = useConnectedServices;
        }
    }
}
