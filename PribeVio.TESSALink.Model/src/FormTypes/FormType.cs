/*
 * Defines a form type owned by a tenant, with name, description and recommended action limited by
 * the validation attributes on each property. The constructor is internal, so code outside the
 * assembly gets instances from CreateNew, which chains the fluent setters. Each setter writes
 * through its property into SetProperty and returns the same instance so calls can chain. Update
 * copies the descriptive values from any IFormType and leaves TenantId as it was.
 */
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.FormTypes
{
    [SynchronizationMetadata]
    public class FormType : DomainEntity, IFormType, IAggregateRoot
    {
        #region Private Member Variables

        private string _description;
        private string _name;
        private string _recommendedAction;
        private string _tenantId;

        #endregion

        #region Constructors

        internal FormType()
        {
        }

        #endregion

        #region Properties

        [StringLength(250)]
        [JsonProperty("description")]
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        /// <summary>
        /// True when TenantId is null or empty; it is recomputed on each read and left out of JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsGlobal
            => string.IsNullOrEmpty(TenantId);

        [Required]
        [StringLength(50)]
        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        [StringLength(50)]
        [JsonProperty("recommendedAction")]
        public string RecommendedAction
        {
            get { return _recommendedAction; }
            set { SetProperty(ref _recommendedAction, value); }
        }

        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenants.Tenant))]
        public string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }
        #endregion

        #region Methods

        public static FormType CreateNew(string tenantId, string name, string description, string recommendedAction)
            => new FormType()
                .SetTenantId(tenantId)
                .SetName(name)
                .SetDescription(description)
                .SetRecommendedAction(recommendedAction);

        /// <summary>
        /// The tenant comes from the argument, not from formType, so this copies a type into
        /// another tenant; a null formType throws NullReferenceException on the first property
        /// read.
        /// </summary>
        public static FormType CreateNew(string tenantId, IFormType formType)
            => CreateNew(tenantId, formType.Name, formType.Description, formType.RecommendedAction);

        public FormType SetDescription(string description)
        {
            Description = description;
            return this;
        }

        public FormType SetName(string name)
        {
            Name = name;
            return this;
        }

        public FormType SetRecommendedAction(string recommendedAction)
        {
            RecommendedAction = recommendedAction;
            return this;
        }

        public FormType SetTenantId(string tenantId)
        {
            TenantId = tenantId;
            return this;
        }

        /// <summary>
        /// Does not touch TenantId, so a form type cannot be moved to another tenant through this
        /// call.
        /// </summary>
        public FormType Update(IFormType formType)
            => SetName(formType.Name)
                .SetDescription(formType.Description)
                .SetRecommendedAction(formType.RecommendedAction);
        #endregion
    }
}
