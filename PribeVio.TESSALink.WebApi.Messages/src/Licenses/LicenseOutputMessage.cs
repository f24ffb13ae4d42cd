/*
 * Output form of a license that adds id and tenant name and turns itself into a License model.
 */
using PribeVio.TESSALink.Model.Licenses;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Licenses
{
    public class LicenseOutputMessage : LicenseMessage<LicenseOutputMessage>, ILicenseOutputMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        /// <summary>
        /// Builds the model with CreateNew, then sets each license field explicitly from this
        /// message, TenantId included even though it was already passed to CreateNew. TenantName is
        /// not transferred to the model.
        /// </summary>
        public License ToLicense()
        {
            License license = License.CreateNew(TenantId, this);
            license.Id = this.Id;
            license.AllowedIPList = this.AllowedIPList;
            license.HardwareId = this.HardwareId;
            license.LastPhoneHome = this.LastPhoneHome;
            license.LicenseHistoryItems = this.LicenseHistoryItems;
            license.LicenseKey = this.LicenseKey;
            license.Permission = this.Permission;
            license.TenantId = this.TenantId;
            license.UserId = this.UserId;
            return license;
        }
    }
}
