using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Tenants
{
    /// <summary>
    /// The tenant fields used for lists and lookups: the corporate contact and the two tenant
    /// hierarchies (branches below a head office, and the tenants this one is a customer of).
    /// </summary>
    public interface ITenantProjection : IAggregateRoot
    {
        string[] Branches { get; }
        IdNameValueObject[] BranchesValues { get; }
        Contact CorporateContact { get; }
        string[] CustomerOf { get; }
        IdNameValueObject[] CustomerOfValues { get; }
        string CustomHomeUrl { get; }
        bool IsCertNetCustomer { get; }

        /// <summary>
        /// True when the tenant has at least one branch.
        /// </summary>
        bool IsHeadOffice { get; }

        bool IsLicensed { get; }
    }
}
