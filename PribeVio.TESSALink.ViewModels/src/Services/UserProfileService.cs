/*
 * Keeps the device's saved login profiles. All profiles are stored as one encrypted JSON array in
 * profiles.json under the application base directory. Each profile also has its own encrypted file
 * in the profiles folder, holding the serialized current user. Every read decrypts and
 * deserializes the whole array, and every write serializes, encrypts and rewrites the whole file.
 * Profiles are matched by provider id plus tenant id, and by file name when saved. Profiles
 * without a tenant are upgraded before a delete or a save: the tenant is read from their user file
 * and their sync database folder is renamed to include it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using PribeVio.Ignite;
using PribeVio.Ignite.Security;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public class UserProfileService : IUserProfileService
    {
        #region Instance Variables

        // injected
        private readonly IApplicationInformation _applicationInformation;
        private readonly IApplicationManager _applicationManager;
        private readonly string _directoryName;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly string _profilesDirectoryName;
        /// <summary>
        /// profiles.json sits in the base directory itself, not in the profiles folder that holds
        /// the user files.
        /// </summary>
        private readonly string _profilesFileFullName;
        private readonly string _profilesFileName;
        #endregion

        #region Constructors

        public UserProfileService(IApplicationInformation applicationInformation, IApplicationManager applicationManager, IDomainServiceProxy domainServiceProxy)
        {
            _applicationInformation = applicationInformation ?? throw new TESSALinkException("applicationInformation");
            _applicationManager = applicationManager ?? throw new TESSALinkException("applicationManager");
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException("domainServiceProxy");

            _directoryName = _applicationManager.ApplicationBaseDirectory;
            _profilesDirectoryName = Path.Combine(_directoryName, "profiles");
            _profilesFileName = "profiles.json";
            _profilesFileFullName = Path.Combine(_directoryName, _profilesFileName);

            // Creating the folder here lets later writes of user files assume it exists.
            if (!Directory.Exists(_profilesDirectoryName))
            {
                Directory.CreateDirectory(_profilesDirectoryName);
            }
        }
        #endregion

        #region Methods

        public async Task<UserProfile> DeleteUserProfile(UserProfile userProfile)
        {
            var userProfiles = GetProfiles();
            if (userProfiles == null)
            {
                userProfiles = new UserProfile[0];
            }

            // Legacy profiles get a tenant first, because the match below reads Tenant.Id of every
            // profile.
            await UpdateLegacyProfiles(userProfiles);

            // Swaps the argument for the stored profile with the same file name; First throws when
            // none is stored.
            userProfile = userProfiles.First(n => n.UserProfileFileName == userProfile.UserProfileFileName);

            string userProfileFileName = null;
            // The entry removed is the first one with the same provider id and tenant id as that
            // stored profile.
            var profile = userProfiles.FirstOrDefault(x => x.AuthenticationProviderId == userProfile.AuthenticationProviderId && x.Tenant.Id == userProfile.Tenant.Id);

            if (profile != null)
            {
                userProfileFileName = profile.UserProfileFileName;
                var userProfileFilePath = Path.Combine(_profilesDirectoryName, userProfileFileName);
                if (File.Exists(userProfileFilePath))
                {
                    File.Delete(userProfileFilePath);
                }

                var userProfilesList = userProfiles.ToList();
                userProfilesList.Remove(profile);
                var data = JsonConvert.SerializeObject(userProfilesList.ToArray());
                data = EncryptionHelper.EncryptString(data);
                // The remaining profiles are written back encrypted; the user file was deleted
                // only if it existed.
                File.WriteAllText(_profilesFileFullName, data);
                return userProfile;
            }

            // Null when no stored profile matched.
            return null;
        }

        public UserProfile GetProfile(string tenantId, string authenticationProviderId)
        {
            // An empty provider id returns null before the file is read.
            if (string.IsNullOrEmpty(authenticationProviderId))
                return null;

            var userProfiles = GetProfiles();
            if (userProfiles != null && userProfiles.Any())
            {
                // Get Profile with the same tenant and authenticationProviderId
                var userProfile = userProfiles.FirstOrDefault(x => x.AuthenticationProviderId == authenticationProviderId && x.Tenant != null && x.Tenant.Id == tenantId);

                if (userProfile == null) // Get Profile with authenticationProviderId and null tenant
                    userProfile = userProfiles.FirstOrDefault(x => x.AuthenticationProviderId == authenticationProviderId && x.Tenant == null);

                if (userProfile != null)
                    return userProfile;
            }

            return null;
        }

        public UserProfile[] GetProfiles()
        {
            if (File.Exists(_profilesFileFullName))
            {
                var profilesString = File.ReadAllText(_profilesFileFullName);
                // Null when the file does not exist; the whole file is decrypted before it is
                // deserialized.
                return JsonConvert.DeserializeObject<UserProfile[]>(EncryptionHelper.DecryptString(profilesString));
            }
            return null;
        }

        public async Task SaveLocalUserProfile(UserProfile userProfile)
        {
            var saveUserProfiles = (GetProfiles() ?? new UserProfile[0]).ToList();

            // Matched by user file name: an unknown name is appended, and a known one replaces the
            // stored entry in place, keeping the order.
            if (saveUserProfiles.FirstOrDefault(x => x.UserProfileFileName == userProfile.UserProfileFileName) == null)
            {
                saveUserProfiles.Add(userProfile);
            }
            else
            {
                var index = saveUserProfiles.FindIndex(x => x.UserProfileFileName == userProfile.UserProfileFileName);

                if (index > -1)
                {
                    saveUserProfiles[index] = userProfile;
                }
            }

            // The method contains no await, so it runs synchronously and returns an already
            // completed task.
            var data = JsonConvert.SerializeObject(saveUserProfiles.ToArray());
            data = EncryptionHelper.EncryptString(data);
            File.WriteAllText(_profilesFileFullName, data);
        }

        public async Task<bool> SaveUserProfile(ICurrentUser currentUser, LoginResult loginResult, string pin = null)
        {
            var userProfiles = GetProfiles();
            if (userProfiles == null)
            {
                userProfiles = new UserProfile[0];
            }

            await UpdateLegacyProfiles(userProfiles);

            // Only profiles that have a tenant can match; legacy ones were given one just above.
            var profile = userProfiles.FirstOrDefault(x => x.AuthenticationProviderId == currentUser.AuthenticationProviderId && x.Tenant != null && x.Tenant.Id == currentUser.TenantId);

            string userProfileFileName = null;

            if (profile != null)
            {
                userProfileFileName = profile.UserProfileFileName;
                // A tenant without a name, as the legacy upgrade leaves it, is looked up and named
                // after its corporate contact or, lacking one, its id.
                if (profile.Tenant == null || string.IsNullOrEmpty(profile.Tenant.Name))
                {
                    var tenantProxy = _domainServiceProxy.GetServiceProxy<ITenantDomainService>(false);
                    var tenant = (Tenant)await tenantProxy.GetById(currentUser.TenantId);
                    if (tenant != null)
                        profile.Tenant = IdNameValueObject.CreateNew(tenant.Id, tenant.CorporateContact?.Name ?? tenant.Id);
                }
                // The stored PIN is kept when no PIN is passed.
                if (!string.IsNullOrEmpty(pin))
                    profile.Pin = pin;
            }
            else
            {
                var tenantProxy = _domainServiceProxy.GetServiceProxy<ITenantDomainService>(true);
                var tenant = (Tenant)await tenantProxy.GetById(currentUser.TenantId);

                // A new profile gets a fresh GUID file name, records the EULA as accepted for the
                // current build, and keeps the user's ID and access tokens.
                userProfileFileName = $"{Guid.NewGuid()}.json";
                profile = new UserProfile
                {
                    UserName = currentUser.Name,
                    UserProfileFileName = userProfileFileName,
                    AuthenticationProviderId = currentUser.AuthenticationProviderId,
                    IdToken = ((CurrentUser)currentUser).IdToken,
                    AccessToken = ((CurrentUser)currentUser).AccessToken,
                    Pin = pin,
                    EulaAgreement = new EulaAgreement
                    {
                        BuildVersion = _applicationInformation.Build,
                        HasAcceptedEula = true
                    },
                    Tenant = IdNameValueObject.CreateNew(tenant.Id, tenant.CorporateContact?.Name ?? tenant.Id)
                };
            }

            // The profile list is written before the user file for this profile.
            await SaveLocalUserProfile(profile);

            await SaveUserProfile(userProfileFileName, currentUser);

            // Returns true whenever no exception is thrown.
            return true;
        }

        public async Task UpdateLegacyProfile(UserProfile userProfile)
        {
            // Get the user file path
            var savedUserFilePath = Path.Combine(_profilesDirectoryName, userProfile.UserProfileFileName);
            var savedUserString = File.ReadAllText(savedUserFilePath);
            savedUserString = EncryptionHelper.DecryptString(savedUserString);

            // Store the decrypted user from that file path into a variable called savedUser.
            var savedUser = JsonConvert.DeserializeObject<CurrentUser>(savedUserString);

            // Get the Tenant.Id from savedUser and store it in the new Profile.
            userProfile.Tenant = IdNameValueObject.CreateNew(savedUser.TenantId, string.Empty);
            // Saved with an empty tenant name, which SaveUserProfile later fills in.
            await SaveLocalUserProfile(userProfile);

            // Use savedUser.AuthenticationProviderId without the "auth0|" prefix to store the AuthId of the user in a variable.  Put .cblite2 after it.
            var legacySyncDatabaseFileName = savedUser.AuthenticationProviderId.Replace("auth0|", "") + ".cblite2";
            // Example: provider id "auth0|abc" and tenant "tenant::t1" give legacy folder
            // "abc.cblite2" and new folder "t1_abc.cblite2".
            var newSyncDatabaseFileName = savedUser.TenantId.Replace("tenant::", "") + "_" + savedUser.AuthenticationProviderId.Replace("auth0|", "") + ".cblite2";
            // Update the Sync DB file name so that the local data is not lost on first login
            if (Directory.Exists(Path.Combine(ApplicationOptions.BaseWorkDirectory, legacySyncDatabaseFileName)))
            {
                // Moved only when the legacy folder exists; a missing one is skipped without
                // error.
                Directory.Move(Path.Combine(ApplicationOptions.BaseWorkDirectory, legacySyncDatabaseFileName), Path.Combine(ApplicationOptions.BaseWorkDirectory, newSyncDatabaseFileName));
            }
        }

        private async Task SaveUserProfile(string userProfileFileName, ICurrentUser currentUser)
        {
            // Overwrites the user file with the whole current user, serialized and encrypted;
            // OfflineLogin later decrypts this file to restore the user.
            var userFilePath = Path.Combine(_profilesDirectoryName, userProfileFileName);

            var data = JsonConvert.SerializeObject(currentUser);
            data = EncryptionHelper.EncryptString(data);
            File.WriteAllText(userFilePath, data);
        }

        private async Task UpdateLegacyProfiles(UserProfile[] userProfiles)
        {
            // Upgrades only profiles whose Tenant is null, one after another, and each upgrade
            // rewrites profiles.json.
            foreach (var userProfile in userProfiles.Where(n => n.Tenant == null))
            {
                await UpdateLegacyProfile(userProfile);
            }
        }
        #endregion
    }
}
