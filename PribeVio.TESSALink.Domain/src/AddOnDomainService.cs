/*
 * Provides a fixed list of add-ons, each built from a display name and a key of the form
 * "add-on:...". GetAll builds a new array on each call and does not read the application context.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.AddOns;

namespace PribeVio.TESSALink.Domain
{
    public class AddOnDomainService : DomainService<AddOn>, IAddOnDomainService
    {
        /// <summary>
        /// The application context is only handed on to the base service.
        /// </summary>
        public AddOnDomainService(IApplicationContext applicationContext) : base(applicationContext)
        { }

        /// <summary>
        /// Keys can't be derived from display names: "Forms" maps to "add-on:safety", "CertNet" to
        /// "add-on:head-office", and "add-on:API" keeps its upper case.
        /// </summary>
        public IAddOn[] GetAll()
        {
            return new IAddOn[]
           {
                AddOn.CreateNew("Alerts and Notifications", "add-on:alert-notification"),
                AddOn.CreateNew("API", "add-on:API"),
                AddOn.CreateNew("Asset Management", "add-on:asset-management"),
                AddOn.CreateNew("Analytics", "add-on:analytics"),
                AddOn.CreateNew("Document Management", "add-on:document-management"),
                AddOn.CreateNew("Ecosystem", "add-on:ecosystem"),
                AddOn.CreateNew("FracLog", "add-on:frac-log"),
                AddOn.CreateNew("CertNet", "add-on:head-office"),
                AddOn.CreateNew("Location and Status Management", "add-on:location-and-status-management"),
                AddOn.CreateNew("Forms", "add-on:safety"),
                AddOn.CreateNew("Testbench", "add-on:testbench"),
                AddOn.CreateNew("CertBook", "add-on:cert-book"),
                AddOn.CreateNew("CertMap","add-on:cert-map"),
                AddOn.CreateNew("CertPlan", "add-on:cert-plan"),
                AddOn.CreateNew("Hose STS Timer", "add-on:hose-sts-timer")
           };
        }
    }
}
