/*
 * Request body that names a branch and a list of ids; it neither derives from Message nor
 * implements IInputMessage.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Licenses
{
    public class DistributeLicenseInputMessage
    {
        [JsonProperty("branchId")]
        public string BranchId { get; set; }

        [JsonProperty("ids")]
        public string[] Ids { get; set; }
    }
}
