/*
 * Holds property updates, a mass-action form check and private helpers for assets.
 * UpdateProperties applies owner, location, status and coordinate changes and returns the stored
 * asset without resolving dependencies. ValidateMassActionFillForm decides whether a form template
 * may be filled for a set of assets by looking for attribute ids they share. BuildAdvancedFilters
 * turns attribute search items into the expression that the criteria-based Search adds to each of
 * its queries. AddLocationHistory writes the entry that both update paths create before applying a
 * move.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Services.EmailService;
using PribeVio.Ignite.Synchronization;
using PribeVio.TESSALink.Model.AssetLocationHistories;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using static PribeVio.TESSALink.Model.Assets.AssetProjection;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : DomainService<Asset, AssetProjection>, IAssetDomainService
    {
        /// <summary>
        /// Updates the asset properties and creates a new location history entry when the location changes.
        /// Set updateOwnerRelationship to true to update the location and the owner of this asset parent or children asset.
        /// </summary>
        /// <param name="tenantId">Tenant id of the asset.</param>
        /// <param name="id">Id of the asset to update.</param>
        /// <param name="asset">The asset model with the new properties.</param>
        /// <param name="updateOwnerRelationship">Whether to update the ownership and location of this asset parent or children asset.</param>
        /// <returns>The updated asset.</returns>
        public async Task<IAsset> UpdateProperties(string tenantId, string id, IAsset asset, bool updateOwnerRelationship = false)
        {
            // The stored asset is found without a tenant filter, with the method name passed as an
            // extra argument, as in the save at the end.
            Asset existingAsset = await Repository.FindById(null, id, nameof(UpdateProperties));
            if (asset.OwnerId != existingAsset.OwnerId || asset.LocationId != existingAsset.LocationId)
            {
                // The history entry records the old owner and location, before the incoming values
                // are applied.
                ILocation location = await _locationDomainService.GetById(existingAsset.OwnerId, existingAsset.LocationId);
                await AddLocationHistory(existingAsset, location);
                if (updateOwnerRelationship)
                {
                    //take care of the relationship between parents and children
                    await MoveParentAndChildren(tenantId, id, asset.OwnerId, asset.LocationId);
                }
                else
                {
                    // The metadata change is reported only when parents and children are not
                    // moved. It uses the incoming asset, cast to Asset, for its tenant and id.
                    if (UnitOfWork is ISynchronizationUnitOfWork synchronizationUnitOfWork)
                    {
                        await synchronizationUnitOfWork.ReportChangeOnMetadata(((Asset)asset).TenantId, ((Asset)asset).Id, asset);
                    }
                }
            }

            // Only CurrentStatus is compared here, and the new status entry carries no custom
            // status name.
            if (asset.CurrentStatus != (existingAsset.CurrentStatus))
            {
                existingAsset = existingAsset.SetStatus(new AssetStatus
                {
                    Status = asset.CurrentStatus,
                    UpdatedBy = _currentUser.Name,
                    Date = DateTime.UtcNow
                });
            }
            existingAsset = existingAsset.Update(asset);

            //to set asset coordinates when asset coordinates are empty.
            if (existingAsset.Latitude == null && existingAsset.Longitude == null)
            {
                ILocation location = await _locationDomainService.GetById(existingAsset.OwnerId, existingAsset.LocationId);
                existingAsset = existingAsset.SetCoordinates(location.Latitude, location.Longitude);
            }

            await Repository.Update(existingAsset.TenantId, id, existingAsset, nameof(UpdateProperties));
            // The saved asset is returned as is, without dependency or attribute resolution.
            return existingAsset;
        }

        /// <summary>
        /// Returns true when filling is allowed. It is allowed when the template has no sections or
        /// no fields bound to attributes. It is not allowed if any bound attribute id matches the
        /// id of a Boolean or DropDown attribute on any asset. For example, fields bound to
        /// attributes A and B, checked against an asset whose attribute B is a DropDown, give
        /// false.
        /// </summary>
        public async Task<bool> ValidateMassActionFillForm(string tenantId, string formTemplateId, string[] assetIds)
        {
            // The caller must reach tenantId through its branch hierarchy before anything is read.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            IFormTemplate formTemplate = await _formTemplateDomainService.GetById(tenantId, formTemplateId);
            if (formTemplate.FormTemplateSections == null)
                return true;

            var formAttributeIds = formTemplate.FormTemplateSections.Where(n => n.FormTemplateFields != null && n.FormTemplateFields.Length > 0)
                .SelectMany(n => n.FormTemplateFields)
                .Where(n => !string.IsNullOrEmpty(n.AttributeId))
                .Select(n => n.AttributeId).Distinct();
            if (!formAttributeIds.Any())
                return true;

            // Assets are loaded without dependencies, and then only attributes are resolved, which
            // is all this check reads.
            IAsset[] assets = await GetByIds(tenantId, assetIds, false, false, false);
            assets = await ResolveAttributesDependencies(assets);
            // Both id sets are deferred queries, so the final Any re-runs this filter for each
            // form attribute id.
            var assetAttributeIds = assets.Where(n => n.Attributes != null && n.Attributes.Length > 0)
                .SelectMany(n => n.Attributes)
                .Where(n => n.Attribute.DataType == PribeVio.TESSALink.Model.Attributes.AttributeDataType.Boolean ||
                    n.Attribute.DataType == PribeVio.TESSALink.Model.Attributes.AttributeDataType.DropDown
                ).Select(n => n.Id).Distinct();

            if (formAttributeIds.Any(n => assetAttributeIds.Contains(n)))
                return false;

            return true;
        }

        #region private

        /// <summary>
        /// Removes the items whose PropertyName starts with "attributes" from the search criteria
        /// and builds a filter on the asset attributes from them.
        /// </summary>
        /// <typeparam name="T">Type of data to filter</typeparam>
        /// <param name="searchCriteria">Search criteria; replaced by a copy without the attribute items.</param>
        /// <returns>The attribute filter, or null if none applies.</returns>
        private static Expression<Func<T, bool>> BuildAdvancedFilters<T>(ref ISearchCriteria<T> searchCriteria)
            where T : AssetProjection, IAggregateRoot
        {
            // Paging is saved first because the criteria is replaced by a new one built from the
            // remaining items; the paging is then copied back onto it.
            int? pageSize = searchCriteria.PageSize;
            int? pageNumber = searchCriteria.PageNumber;
            // The attribute items are taken from the original items before the replacement. Only
            // the first attributes.id item, and the first attributes.value item carrying a value,
            // are used.
            var attributeQuery = searchCriteria.Items.Where(n => n.PropertyName.StartsWith("attributes"));
            searchCriteria = SearchCriteria<T>.CreateNew(searchCriteria.Items.Where(n => !n.PropertyName.StartsWith("attributes")).ToArray());
            searchCriteria.PageSize = pageSize;
            searchCriteria.PageNumber = pageNumber;

            if (attributeQuery.Any())
            {

                var attributeIdItem = attributeQuery.FirstOrDefault(n => n.PropertyName.Equals("attributes.id"));
                var attributeValueItem = attributeQuery.FirstOrDefault(n => n.PropertyName.Equals("attributes.value") && (n.Value1 != null || n.Value2 != null));

                // An id with no usable value gives a filter on the attribute's presence alone.
                if (attributeIdItem != null && attributeValueItem == null)
                {
                    var attributeId = attributeIdItem.Value1.ToString();
                    return x => x.Attributes.Any(y => y.Id == attributeId);
                }

                if (attributeIdItem != null && attributeValueItem != null)
                {
                    var attributeId = attributeIdItem.Value1.ToString();

                    switch (attributeValueItem.Operation)
                    {
                        // The three range operations share one rule, chosen by which values are
                        // present. Both values give an inclusive range, Value1 alone gives a lower
                        // bound, and otherwise Value2 gives an upper bound. For example, Value1 5
                        // and Value2 10 match attribute values from 5 to 10.
                        case SearchCriteriaOperation.Between:
                        case SearchCriteriaOperation.GreaterThanOrEqual:
                        case SearchCriteriaOperation.LessThanOrEqual:
                            if (attributeValueItem.Value1 != null && attributeValueItem.Value2 != null)
                            {
                                var attributeValue1 = Convert.ToDouble(attributeValueItem.Value1);
                                var attributeValue2 = Convert.ToDouble(attributeValueItem.Value2);
                                return x => x.Attributes.Any(y => y.Id == attributeId && (double)y.Value >= attributeValue1 && (double)y.Value <= attributeValue2);
                            }
                            if (attributeValueItem.Value1 != null && attributeValueItem.Value2 == null)
                            {
                                var attributeValue1 = Convert.ToDouble(attributeValueItem.Value1);
                                return x => x.Attributes.Any(y => y.Id == attributeId && (double)y.Value >= attributeValue1);
                            }

                            var attributeValue2ltgt = Convert.ToDouble(attributeValueItem.Value2);
                            return x => x.Attributes.Any(y => y.Id == attributeId && (double)y.Value <= attributeValue2ltgt);

                        case SearchCriteriaOperation.Contains:
                            // Contains compares trimmed, lower-cased text on both sides.
                            var attributeValue1sub = attributeValueItem.Value1.ToString().Trim().ToLower();
                            return x => x.Attributes.Any(y => y.Id == attributeId && y.Value.ToString().Trim().ToLower().Contains(attributeValue1sub));

                        // GreaterThan reads Value1 and LessThan reads Value2, each as a strict
                        // bound.
                        case SearchCriteriaOperation.GreaterThan:
                            var attributeValue1gtoe = Convert.ToDouble(attributeValueItem.Value1);
                            return x => x.Attributes.Any(y => y.Id == attributeId && (double)y.Value > attributeValue1gtoe);

                        case SearchCriteriaOperation.LessThan:
                            var attributeValue2ltoe = Convert.ToDouble(attributeValueItem.Value2);
                            return x => x.Attributes.Any(y => y.Id == attributeId && (double)y.Value < attributeValue2ltoe);

                        case SearchCriteriaOperation.NotEqual:
                            // NotEqual matches an attribute with this id whose trimmed,
                            // lower-cased text differs from Value1's text.
                            var attributeValue1notsub = attributeValueItem.Value1.ToString();
                            return x => x.Attributes.Any(y => y.Id == attributeId && y.Value.ToString().Trim().ToLower() != attributeValue1notsub);
                    }
                }
                else
                {
                    // Without an attributes.id item, the attribute items are dropped and no filter
                    // is added.
                    return null;
                }
            }
            // Any operation not listed in the switch also ends here, with no filter.
            return null;
        }

        /// <summary>
        /// This method is for validation of asset update, to create a AssetLocationHistory entry for every asset being updated.
        /// </summary>
        /// <param name="asset">Asset object to be saved.</param>
        /// <param name="location">Location object associated with the asset/</param>
        /// <returns>An instance of the created AssetLocationHistory object.</returns>
        private async Task<IAssetLocationHistory> AddLocationHistory(Asset asset, ILocation location)
        {
            // The owner tenant's corporate contact name is recorded. The entry is stamped with the
            // current UTC time and the current user's name, and stored under the asset's tenant.
            ITenant tenant = await _tenantDomainService.GetById(asset.OwnerId);

            AssetLocationHistory assetLocationHistory = AssetLocationHistory.CreateNew(
                asset.TenantId,
                asset.Id,
                DateTime.UtcNow,
                location.Name,
                tenant.CorporateContact.Name,
                _currentUser.Name);

            return await _assetLocationHistoryDomainService.CreateNew(assetLocationHistory.TenantId, assetLocationHistory);
        }
        #endregion
    }
}
