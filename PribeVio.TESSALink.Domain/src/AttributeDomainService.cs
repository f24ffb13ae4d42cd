/*
 * Manages attributes, which are named values with a data type, for tenants. Creating one reuses
 * any existing attribute whose trimmed, case-insensitive name and data type match, and opts the
 * current tenant in to it. Reads use one cached full list from the repository, which GetAll can
 * narrow to the ids the tenant, or the tenants it is a customer of, have opted into. Writes clear
 * that cache so the next read reloads. Removal is refused while a non-deleted asset or asset
 * template still references the attribute.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Tenants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Attribute = PribeVio.TESSALink.Model.Attributes.Attribute;

namespace PribeVio.TESSALink.Domain
{
    public class AttributeDomainService : DomainService<Attribute>, IAttributeDomainService
    {
        private readonly ITenantDomainService _tenantDomainService;

        public AttributeDomainService(IApplicationContext applicationContext, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode)
            : base(applicationContext)
        {
            // the tenant service is resolved through the proxy for the current application mode
            // and is used for opt-in and tenant lookups.
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
        }

        public void ClearCache()
        {
            // drops the cached attribute list so the next GetAll call reloads it from the
            // repository.
            base.ClearItemFromCache();
        }

        public async Task<IAttribute> CreateNew(IAttribute attribute)
        {
            // create new attribute
            var newAttribute = Attribute.CreateNew(attribute);

            // check if the attribute already exists... (match both name and data type)
            var exists = await Repository.Find(x => x.Name.ToLower().Trim() == attribute.Name.ToLower().Trim() && x.DataType.ToString() == attribute.DataType.ToString());

            // e.g. an incoming " Temp " Number matches a stored "temp" Number, so no record is
            // added; the tenant opts in to the first match, the newAttribute built above is
            // discarded, and the cache is left as it was.
            if (exists.Length > 0)
            {
                // if it does exist, opt-in to it, and return the existing attribute.
                await _tenantDomainService.OptInAttribute(CurrentUser.TenantId, exists.First().Id);
                return exists.First();
            }

            // new attribute...
            // save the new attribute...
            newAttribute = await Repository.Add(newAttribute);

            // then opt-in to attribute
            await _tenantDomainService.OptInAttribute(CurrentUser.TenantId, newAttribute.Id);

            // cleared only after the add and opt-in, so the next GetAll includes the new
            // attribute.
            base.ClearItemFromCache();

            return newAttribute;
        }

        public async Task<IAttribute[]> GetAll(bool onlyOptIn = true, string? tenantId = null)
        {
            // the whole attribute list, ordered by lowercase name, is cached for the large caching
            // time and shared by every lookup in this service.
            var attributes = await base.GetResultFromCache(ApplicationOptions.MemoryCacheOptions.CachingTimeinMinutesLarge, async () =>
            {
                return await Repository.GetAll(x => x.Name.ToLower());
            });

            // filter by only opt-in attributes by tenant...
            if (onlyOptIn)
            {
                // get current tenant...
                var tenant = await _tenantDomainService.GetById(CurrentUser.TenantId ?? tenantId);

                // the current user's tenant id takes precedence over the tenantId argument; if no
                // tenant is found, the method returns an empty array rather than all attributes.
                if (tenant != null)
                {
                    // get opt-in/associated attributes
                    var ids = tenant.Attributes != null ? tenant.Attributes.ToList() : new List<string>();

                    // a customer tenant also sees the attributes its parent tenants opted into,
                    // e.g. own [a] plus a parent's [b, a] gives ids [a, b, a], which Distinct
                    // below reduces to [a, b].
                    if ((tenant.CustomerOf != null) && (tenant.CustomerOf.Length > 0))
                    {
                        // get tenants this tenant is a customer of...
                        var parents = await _tenantDomainService.GetByIds(tenant.CustomerOf);

                        foreach (var parent in parents)
                        {
                            // add parent tenant's attributes...
                            if ((parent != null) && (parent.Attributes != null) && (parent.Attributes.Length > 0))
                            {
                                ids.AddRange(parent.Attributes);
                            }
                        }
                    }

                    // filter out attributes that the current tenant is not aligned with...
                    var filterAttributes = from n in attributes
                                           where ids.Distinct().Contains(n.Id)
                                           select n;

                    return filterAttributes.ToArray();
                }

                return Array.Empty<IAttribute>();
            }
            else
            {
                // with onlyOptIn false, the full cached list is returned with no tenant lookup.
                return attributes;
            }
        }

        public async Task<IAttribute?> GetById(string id)
        {
            // looks in the unfiltered list, so an attribute is found whether or not the tenant
            // opted in; returns null when no id matches.
            var attributes = await GetAll(false);

            return attributes.FirstOrDefault(n => n.Id == id);
        }

        public async Task<IAttribute[]> GetByIds(string[] ids)
        {
            var attributes = await GetAll(false);

            return attributes.Where(n => ids.Contains(n.Id)).ToArray();
        }

        public async Task<IAttribute[]> GetByName(string name)
        {
            // unlike the duplicate check in CreateNew and Update, this name match is exact and
            // case-sensitive, and it can return several attributes that share a name but differ in
            // data type.
            var attributes = (await GetAll(false)).Where(n => n.Name == name).ToArray();

            if (attributes.Length == 0)
            {
                // an empty match is reported as not found instead of returning an empty array.
                throw new TESSALinkNotFoundException($"Attribute {name} does not exist.");
            }

            return attributes;
        }

        public async Task RemoveById(string id)
        {
            // make sure this attribute is not associated with any non-deleted assets...
            var assetExistsWithAttribute = await base.UnitOfWork.GetRepository<Asset>()
                .Exists(n => n.IsDeleted == false && n.Attributes.Select(x => x.Id).Contains(id));

            // asset templates are queried only when no non-deleted asset references the id.
            if (assetExistsWithAttribute == false)
            {
                // make sure this attribute is not associated with any non-deleted asset templates...
                assetExistsWithAttribute = await base.UnitOfWork.GetRepository<AssetTemplate>()
                    .Exists(n => n.IsDeleted == false && n.Attributes.Select(x => x.Id).Contains(id));
            }

            if (assetExistsWithAttribute == true)
            {
                throw new TESSALinkException($"This Attribute cannot be deleted because it is associated with one or more dependent records.");
            }

            // runs only after both dependency checks pass, and the cache is cleared afterwards so
            // the removed attribute stops appearing.
            await base.Repository.Remove(null, id);

            base.ClearItemFromCache();
        }

        public async Task<IAttribute[]> Search(ISearchCriteria<Attribute> searchCriteria, bool onlyOptIn = true, string? tenantId = null)
        {
            // the criteria become an expression that is compiled and run in memory against the
            // cached list, not sent to the repository.
            var expression = new SearchCriteriaExpressionBuilder<Attribute>().AddSearchCriteria(searchCriteria).Build();

            // Cast requires every cached entry to be a concrete Attribute instance.
            var attributes = (await GetAll(onlyOptIn, tenantId)).Cast<Attribute>().ToArray();

            // paging applies only when both values are set, and page numbers start at 1, e.g. page
            // 3 with size 10 skips 20 items and takes 10.
            if ((searchCriteria.PageNumber != null) && (searchCriteria.PageSize != null))
            {
                return attributes.Where(expression.Compile()).Skip((searchCriteria.PageNumber.Value - 1) * searchCriteria.PageSize.Value).Take(searchCriteria.PageSize.Value).ToArray();
            }

            return attributes.Where(expression.Compile()).ToArray();
        }

        /// <summary>
        /// mutates the given form in place and returns the same instance.
        /// </summary>
        public async Task<Form> SetAttributesFields(Form form, AssetAttribute[]? assetAttributes)
        {
            // get attribute ids
            string[] attributeIds = form.FormSections == null ? Array.Empty<string>() : (from n in form.FormSections.Where(n => (n.FormFields != null) && n.FormFields.Any(f => f.Type == FormFieldType.AttributeReference)).SelectMany(n => n.FormFields)
                                     select n.AttributeId!).ToArray();

            // the ids come from every field in any section that has at least one
            // attribute-reference field, so fields of other types in those sections also
            // contribute their AttributeId.
            if ((form.FormSections != null) && attributeIds.Any())
            {
                // get attributes
                var attributes = await this.GetByIds(attributeIds);

                foreach (var section in form.FormSections.Where(s => s.FormFields != null))
                {
                    foreach (var field in section.FormFields.Where(f => f.Type == FormFieldType.AttributeReference && f.AttributeId != null))
                    {
                        // when the asset has a value set for this attribute, its defaults, min,
                        // max, thresholds and unit replace the field's own.
                        if (assetAttributes != null)
                        {
                            // update field options with assigned asset attribute values
                            var assetAttribute = assetAttributes.FirstOrDefault(n => n.Id == field.AttributeId);

                            if (assetAttribute != null)
                            {
                                field.DefaultValues = assetAttribute.DefaultValues;
                                field.MaxValue = assetAttribute.MaxValue;
                                field.MinValue = assetAttribute.MinValue;
                                field.MaxThresholdValue = assetAttribute.MaxThresholdValue;
                                field.MinThresholdValue = assetAttribute.MinThresholdValue;
                                field.UnitOfMeasurement = assetAttribute.UnitOfMeasurement;
                            }
                        }

                        // find linked attribute to field...
                        var attribute = attributes.FirstOrDefault(n => n.Id == field.AttributeId);

                        // a field whose attribute is not found keeps its name and the
                        // AttributeReference type.
                        if (attribute != null)
                        {
                            // add attribute name to field name...
                            field.Name += $" ({attribute.Name})";

                            // set field type to be most appropriate for the associated attribute data type...
                            field.Type = ConvertToFormFieldType(attribute.DataType);

                            if (attribute.DataType == AttributeDataType.Boolean)
                            {
                                // Boolean options always become true and false, overwriting any
                                // defaults copied from the asset above.
                                field.DefaultValues = new[] { "true", "false" };
                            }
                            else if (attribute.DataType == AttributeDataType.DropDown)
                            {
                                // the Pass, Fail and N/A options are used only when neither the
                                // field nor the asset supplied any defaults.
                                if ((field.DefaultValues == null) || (field.DefaultValues.Length == 0))
                                {
                                    field.DefaultValues = new[] { "Pass", "Fail", "N/A" };
                                }
                            }
                        }
                    }
                }
            }

            return form;
        }

        public async Task<IAttribute> Update(string id, IAttribute attribute)
        {
            // does the new attribute already exists? (Check for duplicates)...
            if (await base.Repository.CheckForDuplicates(null, id, x => x.Name.ToLower().Trim() == attribute.Name.ToLower().Trim() && x.DataType.ToString() == attribute.DataType.ToString()))
            {
                throw new TESSALinkException($"Attribute with name '{attribute.Name}' and data type '{attribute.DataType}' already exists");
            }

            // Get existing attribute record...
            var existingAttribute = await base.Repository.FindById(null, id);

            // then update it...
            existingAttribute = existingAttribute.Update(attribute);

            // then save...
            await base.Repository.Update(null, existingAttribute.Id, existingAttribute);

            // cleared after saving so the cached list reflects the new values.
            base.ClearItemFromCache();

            return existingAttribute;
        }

        private FormFieldType ConvertToFormFieldType(AttributeDataType dataType)
        {
            // Number, DropDown and DateTime map to the field type of the same name, Boolean is
            // shown as a dropdown, and any other data type falls back to Text.
            return dataType switch
            {
                AttributeDataType.Number => FormFieldType.Number,
                AttributeDataType.DropDown => FormFieldType.DropDown,
                AttributeDataType.DateTime => FormFieldType.DateTime,
                AttributeDataType.Boolean => FormFieldType.DropDown,
                _ => FormFieldType.Text
            };
        }
    }
}
