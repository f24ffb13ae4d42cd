/*
 * Read-only license with a key, a hardware id, a user, a permission, an allowed IP list, a
 * history, and an optional time of the last phone-home.
 */
using PribeVio.Ignite;

using System;

namespace PribeVio.TESSALink.Model.Licenses
{

    public interface ILicense : IAggregateRoot
    {
        string[] AllowedIPList { get; }
        string HardwareId { get; }

        DateTime? LastPhoneHome { get; }

        LicenseHistoryItem[] LicenseHistoryItems { get; }

        string LicenseKey { get; }

        string Permission { get; }

        string UserId { get; }
    }
}
