using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Tenants
{
    /// <summary>
    /// A tenant (company) with its opted-in attributes, manufacturers, statuses and tags, its
    /// reorder contacts and its settings. The add-on flags are worked out from its licences when
    /// the tenant is read.
    /// </summary>
    public interface ITenant : ITenantProjection
    {
        string[] Attributes { get; }
        string CompleteAddress { get; }
        string[] CustomStatuses { get; }
        bool IsCertBoardCustomer { get; }
        bool IsCertBookCustomer { get; }
        bool IsCertMapCustomer { get; }
        string[] Manufacturers { get; }
        string Notes { get; }
        Contact[] ReorderContacts { get; }
        TenantSettings Settings { get; }
        string[] Tags { get; }

        Tenant ClearBranches();
        void SetAsLicensed();
        void SetAsUnlicensed();
        Tenant SetBranchesValues(ITenant[] tenants);
        Tenant SetCustomerOfValues(ITenant[] tenants);
        Tenant SetIsCertBoardCustomer(bool isCertBoardCustomer);
        Tenant SetIsCertBookCustomer(bool isCertBookCustomer);
        Tenant SetIsCertMapCustomer(bool isCertMapCustomer);
    }
}
