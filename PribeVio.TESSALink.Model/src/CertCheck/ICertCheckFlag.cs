/*
 * Settable flag raised on an asset, with contact details, comments, urgency and an optional
 * position; unlike most aggregates here, every member has a setter.
 */
using PribeVio.Ignite;

using System;

namespace PribeVio.TESSALink.Model.CertCheck
{
    public interface ICertCheckFlag : IAggregateRoot
    {
        string AssetId { get; set; }

        string Comments { get; set; }

        string EmailAddress { get; set; }

        DateTime FlaggedOn { get; set; }

        double? Latitude { get; set; }

        double? Longitude { get; set; }

        string PhoneNumber { get; set; }

        UrgencyTypes Urgency { get; set; }
    }
}
