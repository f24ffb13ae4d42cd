/*
 * Declares what view models need from the current session: user preferences and cached entry
 * values. The read-only properties expose preferences, and paired Get and Set methods read and
 * change them. The interface does not say whether a property and its matching Get method must
 * return the same value. Owner and location are cached as IdNameValueObject, and order number and
 * PO as strings, through the Set…Cache methods, and are read back through the GetCached… methods.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.UserPreferences;
using System.Collections.Generic;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface ICurrentSessionService
    {
        bool AutoCopyLastOrderNumberAndPONumber { get; }
        IApplicationMode CurrentApplicationMode { get; }
        PhotoResolution PhotoResolution { get; }
        DateFormatPreference DateFormatPreference { get; }
        IgniteGeolocationAccuracy GeolocationAccuracy { get; }
        /// <summary>
        /// The set is returned by reference and HashSet is mutable, so callers can add or remove
        /// pinned assets without any setter, and duplicates collapse.
        /// </summary>
        HashSet<string> PinnedAssets { get; }
        string Language { get; }
        bool RememberLastOwnerAndLocation { get; }
        bool UseConnectedServices { get; }
        bool CachedPreviewCertAsDefault { get; }

        bool GetAutoCopyLastOrderNumberAndPONumber();
        DateFormatPreference GetDateFormatPreference();
        IdNameValueObject GetCachedLocation();
        string GetCachedOrderNumber();
        IdNameValueObject GetCachedOwner();
        string GetCachedPO();
        bool GetCachedPreviewCertAsDefault();
        IgniteGeolocationAccuracy GetGeolocationAccuracy();
        PhotoResolution GetPhotoResolution();
        bool GetRememberLastOwnerAndLocation();
        bool GetUseConnectedServices();
        void SetAutoCopyLastOrderNumberAndPONumber(bool autoCopyLastOrderNumberAndPONumber);
        void SetDateFormatPreference(DateFormatPreference dateFormatPreference);
        void SetGeolocationAccuracy(IgniteGeolocationAccuracy geolocationAccuracy);
        /// <summary>
        /// Language can be set here but has no Get method, so it is read only through the Language
        /// property.
        /// </summary>
        void SetLanguage(string language);
        void SetLocationCache(IdNameValueObject location);
        void SetOrderNumberCache(string orderNumber);
        void SetOwnerCache(IdNameValueObject owner);
        void SetPhotoResolution(PhotoResolution photoResolution);
        void SetPOCache(string PO);
        void SetPreviewCertAsDefault(bool previewCertAsDefault);
        void SetRememberLastOwnerAndLocation(bool rememberLastOwnerAndLocation);
        void SetUseConnectedServices(bool useConnectedServices);
    }
}
