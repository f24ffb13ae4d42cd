/*
 * Gathers an address, assets, a form, tenant name, two users and certificate header, footer and
 * image bytes into one object. The constructor turns the address, assets and form into their
 * view-model types. Newtonsoft.Json writes most properties under fixed camelCase keys.
 */
using PribeVio.TESSALink.ViewModels.Shared.TestBenchModels;
using Newtonsoft.Json;
using System.Linq;

namespace PribeVio.TESSALink.ViewModels.Shared
{
    public class TestBenchModel
    {

        #region Constructors
        public TestBenchModel(Ignite.Address address, Model.Assets.Asset[] assets, Model.Forms.Form form, string tenantName, byte[] certHeader, byte[] certFooter, byte[] image)
        {
            Address = new Address(address);
            // Each asset gets its own view wrapper through Select. A null assets array makes
            // Select throw ArgumentNullException.
            Assets = assets.Select(x => new Asset(x)).ToArray();
            Form = new TestBenchForm(form);
            TenantName = tenantName;
            // User and SignOffUser start as two separate new User objects and take nothing from
            // the arguments.
            User = new User();
            SignOffUser = new User();
            CertHeader = certHeader;
            CertFooter = certFooter;
            Image = image;
        }
        #endregion

        #region Public properties

        [JsonProperty("address")]
        public Address Address { get; set; }

        [JsonProperty("assets")]
        public Asset[] Assets { get; set; }

        [JsonProperty("certFooter")]
        public byte[] CertFooter { get; set; }

        [JsonProperty("certHeader")]
        public byte[] CertHeader { get; set; }

        [JsonProperty("form")]
        public TestBenchForm Form { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so unlike its siblings it has no fixed camelCase key.
        /// </summary>
        public byte[] Image { get; set; }

        [JsonProperty("signOffUser")]
        public User SignOffUser { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }
        #endregion
    }
}
