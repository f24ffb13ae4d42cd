/*
 * Answers certification checks for a piece of equipment found by identifier, barcode or chip id,
 * stores user flags against assets and returns the latest certificate when the owning tenant
 * permits it. Each lookup path goes through DetermineCertCheckStatus, which works through a fixed
 * order of checks: match count, CERTNet membership, active status, overdue schedules, completed
 * forms, the latest failed inspection per schedule, and then download permission. It returns the
 * first failing outcome as the result. Every outcome is sent as a "CertCheck" instrumentation
 * event. Barcode and chip lookups that match nothing also record an UnknownAsset once per
 * identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.UnknownAssets;
using PribeVio.TESSALink.WebApi.Messages.CertCheck;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Domain service over CertCheckFlag records; its Repository comes from the DomainService base
    /// and holds only flags, while assets, forms, files and tenants are reached through the
    /// injected services.
    /// </summary>
    public class CertCheckDomainService : DomainService<CertCheckFlag>, ICertCheckDomainService
    {
        private readonly IAssetDomainService _assetDomainService;
        private readonly ICertificateDomainService _certificateDomainService;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IInstrumentation _instrumentation;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IUnknownAssetDomainService _unknownAssetDomainService;

        public CertCheckDomainService(IApplicationContext applicationContext, IAssetDomainService assetDomainService,
            ICertificateDomainService certificateDomainService,
            IFileDomainService fileDomainService, IFormDomainService formDomainService, IInstrumentation instrumentation,
            ITenantDomainService tenantDomainService,
            ITenantPreferencesDomainService tenantPreferencesDomainService,
            IUnknownAssetDomainService unknownAssetDomainService) : base(applicationContext)
        {
            // Each dependency is required: a null argument throws TESSALinkException carrying the
            // parameter name, so a half-built service never exists.
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _certificateDomainService = certificateDomainService ?? throw new TESSALinkException(nameof(certificateDomainService));
            _fileDomainService = fileDomainService ?? throw new TESSALinkException(nameof(fileDomainService));
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _instrumentation = instrumentation ?? throw new TESSALinkException(nameof(instrumentation));
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
            _unknownAssetDomainService = unknownAssetDomainService ?? throw new TESSALinkException(nameof(unknownAssetDomainService));
        }

        #region Methods

        /// <summary>
        /// Returns false for a null message, but throws when the asset id resolves to nothing, so
        /// callers see two distinct failure modes. The stored flag takes its tenant from the asset,
        /// not from the input.
        /// </summary>
        public async Task<bool> Flag(FlagInputMessage flagInputMessage)
        {
            if (flagInputMessage == null)
            {
                return false;
            }

            var asset = (AssetProjection)await _assetDomainService.GetById(flagInputMessage.AssetId);
            if (asset == null)
            {
                throw new TESSALinkException("Asset not found.");
            }

            var flag = CertCheckFlag.CreateNew(flagInputMessage.AssetId, flagInputMessage.Latitude, flagInputMessage.Longitude, flagInputMessage.EmailAddress, flagInputMessage.PhoneNumber,
                flagInputMessage.Comments, flagInputMessage.Urgency, asset.TenantId);
            await Repository.Add(flag);

            InstrumentCertCheckFlag();

            return true;
        }

        /// <summary>
        /// Free-text lookup: no coordinates are passed, so the asset's position is left unchanged,
        /// although the background update still marks it as checked. Blank input returns null
        /// rather than an Unknown result.
        /// </summary>
        public async Task<Result> Get(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return null;
            }

            var assets = await _assetDomainService.GetByIdentifiers(query);
            return await DetermineCertCheckStatus(null, assets);
        }

        public async Task<Result> GetByBarcode(string barcode, GpsCoordinate coordinates)
        {
            if (string.IsNullOrWhiteSpace(barcode))
            {
                return null;
            }

            // GetByBarcode also records unknown barcodes; the result from DetermineCertCheckStatus
            // is returned unchanged in every case.
            var assets = await _assetDomainService.GetByBarcode(barcode);
            var result = await DetermineCertCheckStatus(coordinates, assets);

            // Only the zero-match case records an UnknownAsset; several matches also yield
            // Unknown, but the assets array is then non-empty, so nothing is stored. The search
            // before CreateNew keeps one record per barcode even if the same barcode is scanned
            // repeatedly.
            if (assets == null || !assets.Any())
            {
                if (result.ResultType == ResultType.Unknown)
                {
                    var criteria = SearchCriteria<UnknownAsset>.CreateNew();
                    criteria.AddItem("barcode", SearchCriteriaOperation.Equal, barcode);
                    var unknownAsset = await _unknownAssetDomainService.Search(criteria);
                    if (unknownAsset == null || !unknownAsset.Any())
                    {
                        // Only the barcode and the scan coordinates are filled; chip id and the
                        // third field stay null.
                        var asset = UnknownAsset.CreateNew(barcode, null, null, coordinates);
                        await _unknownAssetDomainService.CreateNew(asset);
                    }
                }
            }

            return result;
        }

        public async Task<Result> GetByChipId(string chipId, GpsCoordinate coordinates)
        {
            if (string.IsNullOrWhiteSpace(chipId))
            {
                return null;
            }

            var assets = await _assetDomainService.GetByChipId(chipId);
            var result = await DetermineCertCheckStatus(coordinates, assets);

            // Same unknown-asset handling as GetByBarcode, keyed on the "chipId" search field
            // instead of "barcode".
            if (assets == null || !assets.Any())
            {
                if (result.ResultType == ResultType.Unknown)
                {
                    var criteria = SearchCriteria<UnknownAsset>.CreateNew();
                    criteria.AddItem("chipId", SearchCriteriaOperation.Equal, chipId);
                    var unknownAsset = await _unknownAssetDomainService.Search(criteria);
                    if (unknownAsset == null || !unknownAsset.Any())
                    {
                        var asset = UnknownAsset.CreateNew(null, chipId, null, coordinates);
                        await _unknownAssetDomainService.CreateNew(asset);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the generated certificate bytes for the asset's most recent certificate;
        /// timeZoneOffset is passed through to the certificate service.
        /// </summary>
        public async Task<byte[]> GetCertificate(string assetId, int timeZoneOffset)
        {
            if (string.IsNullOrWhiteSpace(assetId))
            {
                return null;
            }

            var asset = (AssetProjection)await _assetDomainService.GetById(assetId);

            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(asset.TenantId);

            // Permission is read from the asset creator's tenant (TenantId), not the owner's; a
            // refusal throws rather than returning null.
            if (!tenantPreferences.AllowCertCheckUsersToDownloadCertificates)
            {
                throw new TESSALinkException("This tenant does no allow CERTCheck users to download certificates.");
            }

            var certificate = await _certificateDomainService.GetLastCertByAssets(asset.TenantId, true, timeZoneOffset, assetId);

            // The event is tracked after GetLastCertByAssets returns, so it is recorded whatever
            // bytes, if any, come back.
            InstrumentCertCheckGetCertificate(asset.TenantId, asset.TenantName, assetId, "Certificate Generated.");

            return certificate;
        }

        /// <summary>
        /// Pages through stored flags with the caller's PageSize and PageNumber, always ordered
        /// newest FlaggedOn first by GetSortCriteria.
        /// </summary>
        public async Task<ICertCheckFlag[]> Search(ISearchCriteria<CertCheckFlag> searchCriteria)
        {
            var criteria = new SearchCriteriaExpressionBuilder<CertCheckFlag>().AddSearchCriteria(searchCriteria);

            var results = await Repository.Find(criteria.Build(), GetSortCriteria(), searchCriteria.PageSize, searchCriteria.PageNumber);

            return results;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The checks run in a fixed order, and the first failing one decides the result. Before
        /// the tenant check, outcomes are fresh Results without asset details. After it,
        /// NotCertified results keep the asset fields filled in so far, including the image when
        /// one was loaded.
        /// </summary>
        private async Task<Result> DetermineCertCheckStatus(GpsCoordinate coordinates, params IAsset[] assets)
        {
            // A null or empty array both mean no match; the usage event records an asset count of
            // 0.
            if (assets == null || assets != null && !assets.Any())
            {
                var message = "Equipment identifier not found.";
                InstrumentCertCheckUsage(ResultType.Unknown, 0, message);
                return new Result { Message = message, ResultType = ResultType.Unknown };
            }

            // Ambiguity is not resolved: two or more matches give Unknown, and the event records
            // the real count, e.g. 3.
            if (assets != null && assets.Count() > 1)
            {
                var message = "Unable to uniquely identify equipment.";
                InstrumentCertCheckUsage(ResultType.Unknown, assets.Count(), message);
                return new Result { Message = message, ResultType = ResultType.Unknown };
            }

            var asset = (Asset)assets.First();

            // The coordinate update runs on the thread pool and is not awaited. It starts before
            // the CERTNet check below, so the asset is updated even when the caller gets Unknown.
            Task.Run(() =>
            {
                return UpdateAssetCoordinates(coordinates, asset);
            });

            var result = new Result
            {
                AssetId = asset.Id,
                AssetDescription = asset.Description,
                AssetExpirationDate = asset.ExpiryDate > asset.NextDueDate ? asset.NextDueDate : asset.ExpiryDate,
                AssetLocation = asset.LocationFullName,
                AssetNumber = asset.Number,
                ResultType = ResultType.Certified
            };

            var creator = await _tenantDomainService.GetById(asset.TenantId);
            var owner = await _tenantDomainService.GetById(asset.OwnerId);

            // The asset counts if either the creating tenant or the owning tenant is a CERTNet
            // customer; only when both are not is Unknown returned, with a new Result that drops
            // the asset details.
            if (!creator.IsCertNetCustomer && !owner.IsCertNetCustomer)
            {
                var message = "Asset does not belong to a CERTNet Customer.";
                InstrumentCertCheckUsage(ResultType.Unknown, 1, message);
                return new Result { Message = message, ResultType = ResultType.Unknown };
            }

            // The image is loaded before the status checks, so NotCertified results still carry
            // it; a missing file just leaves AssetImage unset.
            if (asset.Image != null && !string.IsNullOrEmpty(asset.Image.InternalName))
            {
                var file = await _fileDomainService.GetFileByName(asset.TenantId, asset.Image.InternalName);
                if (file != null)
                {
                    result.AssetImage = file.Contents;
                }
            }

            if (asset.CurrentStatus != AssetStatusType.Active)
            {
                var message = "Equipment status is not \"Active\".";
                InstrumentCertCheckUsage(ResultType.NotCertified, asset.TenantId, asset.TenantName, asset.Id, message);
                result.Message = message;
                result.ResultType = ResultType.NotCertified;
                return result;
            }

            // Any one overdue schedule is enough to make the asset NotCertified, however many
            // others are current.
            var overDueSchedules = asset.Schedules.Where(x => x.DueStatus == DueStatus.Overdue);
            if (overDueSchedules != null && overDueSchedules.Any())
            {
                var message = "Equipment is overdue for inspection";
                InstrumentCertCheckUsage(ResultType.NotCertified, asset.TenantId, asset.TenantName, asset.Id, message);
                result.Message = message;
                result.ResultType = ResultType.NotCertified;
                return result;
            }

            // Completed work is fetched for the creator tenant and asset; having no forms at all
            // means NotCertified.
            var forms = await _formDomainService.GetCompletedWork(asset.TenantId, asset.Id);
            if (forms == null || !forms.Any())
            {
                var message = "No certification record found.";
                InstrumentCertCheckUsage(ResultType.NotCertified, asset.TenantId, asset.TenantName, asset.Id, message);
                result.Message = message;
                result.ResultType = ResultType.NotCertified;
                return result;
            }

            // Keeps forms whose ScheduleId belongs to this asset, takes the latest-completed form
            // in each schedule and counts those whose status is Fail. Example: for one schedule, a
            // Fail form followed by a later Completed form counts 0; if the Fail form is the later
            // one, it counts 1 and the asset is NotCertified.
            var formsFailed = forms.Where(form => asset.Schedules.Select(x => x.Id).Contains(form.ScheduleId)).GroupBy(form => form.ScheduleId, (key, group) => group.OrderByDescending(x => x.CompletedDate).First()).Where(x => x.Status == FormStatus.Fail).Count();
            if (formsFailed > 0)
            {
                var message = "One of the last inspections has failed.";
                InstrumentCertCheckUsage(ResultType.NotCertified, asset.TenantId, asset.TenantName, asset.Id, message);
                result.Message = message;
                result.ResultType = ResultType.NotCertified;
                return result;
            }

            // The certification date comes from the most recent Completed form across all
            // schedules; if none has that status, CertificationDate stays unset and the result is
            // still Certified.
            var lastForm = forms.Where(x => x.Status == FormStatus.Completed || x.Status == FormStatus.Completed).OrderByDescending(x => x.CompletedDate).FirstOrDefault();
            if (lastForm != null)
            {
                result.CertificationDate = lastForm.CompletedDate;
            }

            var creatorPreferences = await _tenantPreferencesDomainService.GetByTenant(asset.TenantId);
            var ownerPreferences = await _tenantPreferencesDomainService.GetByTenant(asset.OwnerId);
            // Downloading is offered only if the creator allows it, matching GetCertificate, which
            // checks the creator's preference (asset.TenantId).
            result.CanDownloadCertificate = creatorPreferences.AllowCertCheckUsersToDownloadCertificates;

            InstrumentCertCheckUsage(ResultType.Certified, asset.TenantId, asset.TenantName, asset.Id, "Certified");

            return result;
        }

        /// <summary>
        /// Sorting used by Search: descending FlaggedOn, so the latest flags come first on page
        /// one.
        /// </summary>
        private ISortingCriteria<CertCheckFlag> GetSortCriteria()
        {
            var sortCriteria = SortingCriteria<CertCheckFlag>.CreateNew()
                .AddSortingCriteriaItem(SortingType.OrderByDescending, n => n.FlaggedOn);

            return sortCriteria;
        }

        /// <summary>
        /// Records only the operation; flag content and tenant are not included in the event.
        /// </summary>
        private void InstrumentCertCheckFlag()
        {
            _instrumentation.TrackEvent("CertCheck", new Dictionary<string, string>
            {
                {
                    "Operation", "Flag"
                }
            }, new Dictionary<string, double>());
        }

        private void InstrumentCertCheckGetCertificate(string tenantId, string tenantName, string assetId, string message)
        {
            _instrumentation.TrackEvent("CertCheck", new Dictionary<string, string>
            {
                { "Operation", "Get Certificate" },
                { "Asset Id", assetId },
                { "Message", message },
                { "Tenant Id", tenantId },
                { "Tenant Name", tenantName }
            }, new Dictionary<string, double>());
        }

        /// <summary>
        /// Used when no single asset was resolved, so no tenant or asset id is known. The count
        /// metric's key includes the result type, e.g. "CertCheck - &lt;display name&gt; - Asset
        /// Count" with the number of matches (0, or 2 and more).
        /// </summary>
        private void InstrumentCertCheckUsage(ResultType resultType, int assetCount, string message)
        {
            _instrumentation.TrackEvent("CertCheck", new Dictionary<string, string>
            {
                {
                    "Operation", "Query"
                },
                {
                    "Message", message
                },
                {
                    "Result Type", resultType.ToDisplayString()
                }
            }, new Dictionary<string, double>
            {
                {
                    $"CertCheck - {resultType.ToDisplayString()} - Asset Count", assetCount
                },
                {
                    "CertCheck Asset Count", 1
                }
            });
        }

        /// <summary>
        /// Used once a single asset is resolved. The type-specific count is always 1, and the event
        /// carries tenant and asset identity for reporting.
        /// </summary>
        private void InstrumentCertCheckUsage(ResultType resultType, string tenantId, string tenantName, string assetId, string message)
        {
            _instrumentation.TrackEvent("CertCheck", new Dictionary<string, string>
            {
                {
                    "Operation", "Query"
                },
                {
                    "Asset Id", assetId
                },
                {
                    "Message", message
                },
                {
                    "Result Type", resultType.ToDisplayString()
                },
                {
                    "Tenant Id", tenantId
                },
                {
                    "Tenant Name", tenantName
                }
            }, new Dictionary<string, double>
            {
                {
                    $"CertCheck - { resultType.ToDisplayString() } - Asset Count", 1
                },
                {
                    "CertCheck Asset Count", 1
                }
            });
        }

        /// <summary>
        /// Runs in the background from DetermineCertCheckStatus.
        /// </summary>
        private async Task UpdateAssetCoordinates(GpsCoordinate coordinates, Asset asset)
        {
            // Coordinates are applied only when both parts are present and not both zero, so (0,
            // 0) is treated as no fix. A point such as (0, 12.5) is still stored.
            if (coordinates != null && coordinates.Latitude != null && coordinates.Longitude != null && !(coordinates.Latitude == 0 && coordinates.Longitude == 0))
            {
                asset.SetCoordinates(coordinates.Latitude, coordinates.Longitude);
            }
            // The asset is marked as checked and saved even when no coordinates were applied, for
            // example on the free-text Get path.
            asset.IsCertChecked = true;
            await _assetDomainService.Update(asset.TenantId, asset.Id, asset, false, true, true);
        }

        #endregion
    }
}
