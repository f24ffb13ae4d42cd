/*
 * Content for a reorder email: the reorder, its email assets, and the tenant, user name and user
 * email as plain strings.
 */
using PribeVio.TESSALink.Model.Reorders;

namespace PribeVio.TESSALink.Model.Reports.ReorderEmailReport
{
    public interface IReorderEmailContent
    {
        ReorderEmailAsset[] Assets { get; }
        IReorder Reorder { get; }
        string Tenant { get; }
        string UserEmail { get; }
        string UserName { get; }

    }
}
