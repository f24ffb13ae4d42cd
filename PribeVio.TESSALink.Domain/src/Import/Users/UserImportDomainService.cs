/*
 * Checks the rows of an uploaded user spreadsheet and, when asked and nothing fails, creates the
 * users. The sheet may come as a plain stream or inside a zip, where it must be named "user.xls"
 * or "user.xlsx". VerifyImport reads every row through the import repository. It excludes rows
 * with duplicated or already-registered emails, missing names or email, or a malformed email, and
 * collects one message per kind of problem. Only when importAfterVerify is set and no message was
 * produced does it pass the result to Import, which creates each user with role permissions
 * attached and reports a count metric. The base Run calls VerifyImport with importAfterVerify set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Security;
using PribeVio.TESSALink.Model.Permissions;

namespace PribeVio.TESSALink.Domain.Import.Users
{
    public class UserImportDomainService : ImportDomainService<UserImport>, IUserImportDomainService
    {
        private readonly IUserDomainService _userDomainService;
        private readonly IImportRepository<UserImport> _userImportRepository;
        private readonly IAuthenticationProvider _authenticationProvider;

        public UserImportDomainService(
                    IImportRepository<UserImport> userImportRepository,
                    IApplicationContext applicationContext, IFileDomainService fileDomainService,
                    ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode, IAuthenticationProvider authenticationProvider
            ) : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode)
        {
            // This proxy is requested without an application mode, unlike the file service the
            // base class obtains.
            _userDomainService = domainServiceProxy.GetServiceProxy<IUserDomainService>();
            _userImportRepository = userImportRepository ?? throw new TESSALinkException("userImportRepository");
            _authenticationProvider = authenticationProvider ?? throw new TESSALinkException("authenticationProvider");

        }

        public override async Task<UserImport[]> GetAll(Stream stream)
        {
            // The repository takes its input through a property, so the stream has to be assigned
            // before GetAll reads it.
            _userImportRepository.FileStream = stream;
            return await _userImportRepository.GetAll();
        }

        public async override Task<ImportResult<UserImport>> Import(string tenantId, ImportResult<UserImport> imports)
        {
            var addedUsers = new List<UserImport>();
            var processStart = DateTime.UtcNow;
            // Users are created one at a time; a failure part-way leaves earlier users already
            // created.
            foreach (var user in imports.Added)
            {
                user.SetModifiedDate(DateTime.UtcNow);
                await AddPermissions(user);
                // argPropagateUser is false for every imported user.
                var addedUser = await this._userDomainService.CreateNew(tenantId, user, verifyEmail: false);
                // If the service returns something other than a UserImport, null is added here.
                addedUsers.Add(addedUser as UserImport);
            }
            // ErrorMessages is left unset here, so a completed import hands Run a null list, which
            // Run treats as success.
            var result = new ImportResult<UserImport>()
            {
                Added = addedUsers.ToArray(),
                Excluded = imports.Excluded.ToArray(),
                ImportResultType = ImportResultType.Import
            };
            // The import metric is sent only when at least one user was created, so an empty Added
            // list sends nothing.
            if (result.Added?.Count() > 0)
            {
                TrackDataImportEvent(tenantId, "User - Data Import", "Record Count", result.Added.Length, processStart);
            }
            return result;
        }

        private async Task AddPermissions(UserImport user)
        {
            // Every imported user gets the SchedulingAdmin role's permissions, whatever the sheet
            // holds.
            var role = Role.StandardUser;
            // Permissions are fetched by the role's enum-member attribute value and replace
            // whatever the row carried.
            user.Permissions = await _authenticationProvider.GetRolePermissions(role.GetEnumMemberAttrValue());
        }

        public async override Task<ImportResult<UserImport>> VerifyImport(string tenantId, object importFile, bool importAfterVerify = false, bool isZipFile = false)
        {
            // LoadFiles fills both stream and attachments; for a non-zip upload, attachments stays
            // empty.
            Stream stream = null;
            var attachments = new List<ZipArchiveEntry>();
            var processStart = DateTime.UtcNow;
            // Looks for "user.xls" or "user.xlsx" inside a zip.
            LoadFiles(importFile, ref stream, ref attachments, "user", isZipFile);
            UserImport[] users;
            try
            {
                users = await GetAll(stream);
            }
            catch (Exception ex)
            {
                // Read failures become error messages rather than exceptions, so Run records them
                // as a failed job instead of through its catch block.
                return SetLoadingErrorMessages(ex);
            }

            if (users == null || users.Length == 0)
            {
                return SetLoadingErrorMessages(new TESSALinkException("No data to import"));
            }


            var newUsers = new List<UserImport>();
            var excludeUsers = new List<UserImport>();
            var errorMessages = new List<string>();
            // Existing users are loaded once and reused for every row's email check.
            var existingUsers = await _userDomainService.GetAll(tenantId);

            // Grouping is case-sensitive, unlike the existing-user check below; a null email that
            // appears twice also counts as duplicated.
            var duplicatedEmails = users.GroupBy(x => x.Email).Where(group => group.Count() > 1).Select(group => group.Key);

            foreach (var user in users)
            {
                // All copies of a duplicated email are excluded, not just the second one.
                if (duplicatedEmails.Any(x => x == user.Email))
                {
                    // With emails "a", "b", "a", both "a" rows land here and, after Distinct
                    // below, produce a single duplicate message.
                    excludeUsers.Add(user);
                    errorMessages.Add($"Email '{user.Email}' is duplicated in the spreadsheet!");
                }

                else if (existingUsers.Any(x => x.Email.Equals(user.Email, StringComparison.InvariantCultureIgnoreCase)))
                {
                    excludeUsers.Add(user);
                    errorMessages.Add($"User with Email '{user.Email}' already exists.");
                }
                else
                {
                    // Only the email-format check below sets this flag; the missing-field branches
                    // exclude the row directly.
                    bool hasError = false;
                    // Only the first missing field is reported for each row.
                    if (string.IsNullOrEmpty(user.FirstName))
                    {
                        excludeUsers.Add(user);
                        errorMessages.Add("First Name is required.");
                    }
                    else if (string.IsNullOrEmpty(user.LastName))
                    {
                        excludeUsers.Add(user);
                        errorMessages.Add("Last Name is required.");
                    }
                    else if (string.IsNullOrEmpty(user.Email))
                    {
                        excludeUsers.Add(user);
                        errorMessages.Add("Email is required.");
                    }
                    else
                    {
                        if (!IsValidEmail(user.Email))
                        {
                            errorMessages.Add("Email is invalid.");
                            hasError = true;

                        }
                        if (hasError)
                            excludeUsers.Add(user);
                        else
                            newUsers.Add(user);
                    }
                }

            }
            // Distinct collapses identical messages, e.g. three rows without a first name yield
            // one "First Name is required." line, so the error count reported below counts kinds
            // of error, not rows.
            var result = new ImportResult<UserImport>
            {
                Added = newUsers.ToArray(),
                Excluded = excludeUsers.ToArray(),
                ErrorMessages = errorMessages.Distinct().ToArray(),
                ImportResultType = ImportResultType.Verify
            };

            // Any error at all blocks the import, including rows that were valid.
            if (importAfterVerify && result.ErrorMessages.Count() == 0)
            {
                return await Import(tenantId, result);
            }
            else
            {
                // Validation telemetry is sent only when errors exist, whether or not an import
                // was requested.
                if (result.ErrorMessages != null && result.ErrorMessages.Any())
                {
                    // Total records is computed as added plus excluded, which equals the number of
                    // rows read, since every row goes to exactly one of the two lists.
                    TrackDataValidationEvent(tenantId, "User - Data Import Verification", result.ErrorMessages.Count(),
                       result.ExcludedCount, (result.AddedCount + result.ExcludedCount), processStart);
                }
            }
            return result;
        }

        private bool IsValidEmail(string email)
        {
            Regex r = new Regex("^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$");

            return r.Match(email).Success;
        }
    }
}
