/*
 * Holds whether the EULA was accepted for a build version, mapped to camel-case JSON names through
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels.Login {
    public class EulaAgreement {
        [JsonProperty("buildVersion")]
        public string BuildVersion {
            get;
            set;
        }

        [JsonProperty("hasAcceptedEula")]
        public bool HasAcceptedEula {
            get;
            set;
        }
    }
}
