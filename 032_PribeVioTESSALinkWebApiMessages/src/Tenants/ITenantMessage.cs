using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Tenants;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.Tenants
{
    /// <summary>
    /// Fields of the tenant message, shared by its input and output forms.
    /// </summary>
    public interface ITenantMessage : IMessage
    {
        string[] Attributes { get; set; }
        string[] Branches { get; set; }
        IdNameValueObject[] BranchesValues { get; set; }
        string CompleteAddress { get; set; }
        Contact CorporateContact { get; set; }
        string[] CustomerOf { get; set; }
        IdNameValueObject[] CustomerOfValues { get; set; }
        string CustomHomeUrl { get; set; }
        string[] CustomStatuses { get; set; }
        bool IsCertBoardCustomer { get; set; }
        bool IsCertBookCustomer { get; set; }
        bool IsCertMapCustomer { get; set; }
        bool IsCertNetCustomer { get; set; }
        bool IsHeadOffice { get; }
        bool IsLicensed { get; set; }
        string[] Manufacturers { get; set; }
        string Notes { get; set; }
        Contact[] ReorderContacts { get; set; }
        TenantSettings Settings { get; set; }
        string[] Tags { get; set; }
    }
}
