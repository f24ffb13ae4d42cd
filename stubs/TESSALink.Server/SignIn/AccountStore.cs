// Part of the stand-in for the app's sign-in service: the users and the tokens handed out.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace TESSALink.Server.SignIn
{
    /// <summary>
    /// The seeded users and the access tokens issued to them. A token is an opaque random string
    /// mapped to its user here; tokens are kept in the data folder so they outlive a restart (the
    /// app stores them in offline profiles).
    /// </summary>
    public class AccountStore
    {
        private readonly object _gate = new object();
        private readonly List<Account> _accounts;
        private readonly ConcurrentDictionary<string, string> _tokens;
        private readonly string _tokensFile;
        private readonly string _accountsFile;

        public AccountStore(ServerSettings settings, IEnumerable<Account> seededAccounts)
        {
            Directory.CreateDirectory(settings.DataDirectory);
            _tokensFile = Path.Combine(settings.DataDirectory, "tokens.json");
            _accountsFile = Path.Combine(settings.DataDirectory, "accounts.json");

            // The accounts file keeps each user's current tenant after a switch of identity.
            _accounts = System.IO.File.Exists(_accountsFile)
                ? JsonConvert.DeserializeObject<List<Account>>(System.IO.File.ReadAllText(_accountsFile))
                : seededAccounts.ToList();

            _tokens = System.IO.File.Exists(_tokensFile)
                ? JsonConvert.DeserializeObject<ConcurrentDictionary<string, string>>(System.IO.File.ReadAllText(_tokensFile))
                : new ConcurrentDictionary<string, string>();

            Save();
        }

        public IReadOnlyList<Account> Accounts => _accounts;

        /// <summary>
        /// The user whose e-mail (or sub) and password match, or null.
        /// </summary>
        public Account CheckPassword(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || password == null)
            {
                return null;
            }

            Account account = FindByName(username);
            return account != null && account.Password == password ? account : null;
        }

        public Account FindByName(string username)
        {
            return _accounts.FirstOrDefault(x => string.Equals(x.Email, username, StringComparison.OrdinalIgnoreCase) || x.Sub == username);
        }

        public Account FindBySub(string sub)
        {
            return _accounts.FirstOrDefault(x => x.Sub == sub);
        }

        /// <summary>
        /// The user a token was issued to, or null for an unknown token.
        /// </summary>
        public Account FindByToken(string token)
        {
            if (string.IsNullOrEmpty(token) || !_tokens.TryGetValue(token, out string sub))
            {
                return null;
            }

            return FindBySub(sub);
        }

        public string IssueToken(Account account)
        {
            string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            _tokens[token] = account.Sub;
            Save();
            return token;
        }

        /// <summary>
        /// Moves the user to another tenant among their identities; false when the user has no
        /// identity in that tenant.
        /// </summary>
        public bool SwitchTenant(Account account, string tenantId)
        {
            AccountIdentity identity = account.Identities?.FirstOrDefault(x => x.TenantId == tenantId);
            if (identity == null)
            {
                return false;
            }

            lock (_gate)
            {
                account.TenantId = identity.TenantId;
                account.IsGovUser = identity.IsGovUser;
                identity.LastLogin = DateTime.UtcNow;
            }

            Save();
            return true;
        }

        private void Save()
        {
            lock (_gate)
            {
                System.IO.File.WriteAllText(_tokensFile, JsonConvert.SerializeObject(_tokens));
                System.IO.File.WriteAllText(_accountsFile, JsonConvert.SerializeObject(_accounts, Formatting.Indented));
            }
        }
    }
}
