/*
 * Manages per-user preference records kept under a tenant, finding the signed-in user through the
 * user domain service and tenant defaults through the tenant preferences service. Creation and the
 * parameterless read work from the current user's tenant and authentication provider id, while the
 * other read takes explicit tenant and user ids. When no stored record is found, a read builds an
 * unsaved default from the tenant's measurement and culture settings. It then applies tenant-wide
 * limits and fills in a missing language and date format. Update and removal act on a record id
 * within the current tenant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PribeVio.TESSALink;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.TenantPreferences;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Users;

namespace PribeVio.TESSALink.Domain
{
    public class UserPreferencesDomainService : DomainService<UserPreferences>, IUserPreferencesDomainService

    {
        private readonly ICurrentUser _currentUser;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IUserDomainService _userDomainService;

        public UserPreferencesDomainService(IApplicationContext applicationContext, ITenantPreferencesDomainService tenantPreferencesDomainService, IUserDomainService userDomainService, ICurrentUser currentUser) : base(applicationContext)
        {
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
            _userDomainService = userDomainService ?? throw new TESSALinkException(nameof(userDomainService));
            _currentUser = currentUser;
        }

        public async Task<IUserPreferences> CreateNew(IUserPreferences preferences)
        {
            // The result is cast to User so its Id and name can be read below.
            var user = (User)await _userDomainService.GetByAuthenticationProviderUserId(_currentUser.TenantId, _currentUser.AuthenticationProviderId, false);
            if (user == null)
            {
                throw new TESSALinkException("Cannot save user preferences since the user was not found.");
            }

            // The record is built before the duplicate check, and geolocation accuracy is set to
            // High whatever the incoming preferences hold.
            var newUserPreferences = UserPreferences.CreateNew(_currentUser.TenantId, user.Id, preferences.MeasurementPreferences,
                preferences.Culture, preferences.AutoCopyLastOrderNumberAndPONumber, preferences.RememberLastOwnerAndLocation, preferences.PreviewCertAsDefault, preferences.SynchronizationOptions, preferences.DateFormatPreference, preferences.PhotoResolution, IgniteGeolocationAccuracy.High);

            var userId = user.Id;
            // A user may have only one preferences record per tenant, so a second create throws
            // instead of overwriting the first.
            if (await Repository.Exists(_currentUser.TenantId, x => x.UserId == userId))
            {
                throw new TESSALinkException("User " + user.FirstName + " " + user.LastName + " Preferences already exists.");
            }

            await Repository.Add(_currentUser.TenantId, newUserPreferences, "CreateNew");

            return newUserPreferences;
        }

        public async Task<IUserPreferences> GetPreferences(string tenantId, string userId)
        {
            // An unknown user is not an error here: the repository lookup is skipped and a default
            // record with an empty UserId is returned.
            var user = await _userDomainService.GetById(tenantId, userId);
            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            UserPreferences preferences = null;

            if (user != null)
            {
                preferences = (await Repository.Find(tenantId, n => n.UserId == userId, null, null, "GetPreferences")).FirstOrDefault();
            }

            if (preferences == null)
            {
                // Default values: auto-copy of order and PO numbers on, remember last owner and
                // location on, certificate preview off, no synchronization options or date format,
                // low photo resolution.
                preferences = UserPreferences.CreateNew(tenantId, user != null ? ((User)user).Id : string.Empty, tenantPreferences.MeasurementPreferences, 
                    tenantPreferences.Culture, true, true, false, null, null, PhotoResolution.Low, IgniteGeolocationAccuracy.High);
            }

            // A record without a language gets en-US.
            if (preferences.Language == null)
                preferences.SetLanguage("en-US");

            // Tenant-wide values overwrite the user's record on every read, so these two settings
            // always follow the tenant and cannot differ per user.
            preferences.SetMaximumFetchedRecords(tenantPreferences.MaximumFetchedRecords);
            preferences.SetDueDateCalculationType(tenantPreferences.DueDateCalculationType);
            // Stored records without a date format, and every default record, get M/d/yyyy for
            // both the general and the Kendo format.
            if (preferences.DateFormatPreference == null)
            {
                preferences.SetDateFormat(new DateFormatPreference { GeneralDateFormat = "M/d/yyyy", KendoDateFormat = "M/d/yyyy" });
            }

            return preferences;
        }

        public async Task<IUserPreferences> GetPreferences()
        {
            // Same resolution as the overload above, but the user is found by authentication
            // provider id within the current tenant.
            var user = await _userDomainService.GetByAuthenticationProviderUserId(_currentUser.TenantId, _currentUser.AuthenticationProviderId, false);
            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(_currentUser.TenantId);

            UserPreferences preferences = null;

            if (user != null)
            {
                var userId = ((User)user).Id;
                preferences = (await Repository.Find(_currentUser.TenantId, n => n.UserId == userId, null, null, "GetPreferences")).FirstOrDefault();
            }

            if (preferences == null)
            {
                preferences = UserPreferences.CreateNew(_currentUser.TenantId, user != null ? ((User)user).Id : string.Empty, tenantPreferences.MeasurementPreferences, 
                    tenantPreferences.Culture, true, true, false, null, null, PhotoResolution.Low, IgniteGeolocationAccuracy.High);
            }

            if (preferences.Language == null)
                preferences.SetLanguage("en-US");

            preferences.SetMaximumFetchedRecords(tenantPreferences.MaximumFetchedRecords);
            preferences.SetDueDateCalculationType(tenantPreferences.DueDateCalculationType);
            if (preferences.DateFormatPreference == null)
            {
                preferences.SetDateFormat(new DateFormatPreference { GeneralDateFormat = "M/d/yyyy", KendoDateFormat = "M/d/yyyy" });
            }

            return preferences;
        }

        public async Task RemoveById(string id)
        {
            // The id is looked up only inside the current user's tenant.
            await Repository.Remove(_currentUser.TenantId, id, "RemoveById");
        }

        public async Task<IUserPreferences> Update(string id, IUserPreferences preferences)
        {
            var existingPreferences = await Repository.FindById(_currentUser.TenantId, id, "Update");

            // Update returns the merged entity, and that returned instance is the one saved and
            // returned.
            existingPreferences = existingPreferences.Update(preferences);

            // The tenant comes from the stored record rather than from the current user.
            await Repository.Update(existingPreferences.TenantId, id, existingPreferences, "Update");

            return existingPreferences;
        }
    }
}
