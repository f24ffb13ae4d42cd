using PribeVio.Ignite;
using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Tenants
{
    /// <summary>
    /// Fields of the tenant projection message, shared by its input and output forms.
    /// </summary>
    public interface ITenantProjectionMessage : IMessage
    {
        string[] Branches { get; set; }
        IdNameValueObject[] BranchesValues { get; set; }
        Contact CorporateContact { get; set; }
        string[] CustomerOf { get; set; }
        IdNameValueObject[] CustomerOfValues { get; set; }
        string CustomHomeUrl { get; set; }
        bool IsCertNetCustomer { get; set; }
        bool IsHeadOffice { get; set; }
        bool IsLicensed { get; set; }
    }
}
