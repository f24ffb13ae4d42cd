/*
 * Bundles what a reorder email needs: the reorder, its assets, the tenant and the user's name and
 * email. The setters are internal, so code outside this assembly gets instances only through
 * Create, which copies the name and email from the user.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Reorders;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.ReorderEmailReport
{
    public class ReorderEmailContent : IReorderEmailContent
    {
        public ReorderEmailAsset[] Assets { get; internal set; }
        public IReorder Reorder { get; internal set; }
        public string Tenant { get;  internal set; }
        public string UserEmail { get;  internal set; }
        public string UserName { get;  internal set; }

        public static ReorderEmailContent Create(ICurrentUser user, IReorder reorder, ReorderEmailAsset[] assets, string tenant)
        {
            return new ReorderEmailContent() { UserName = user.Name, UserEmail = user.Email, Reorder = reorder, Assets = assets, Tenant = tenant };
        }
    }
}
