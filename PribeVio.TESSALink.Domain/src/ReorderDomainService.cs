/*
 * Manages reorder records for tenants: it creates them for one asset or for many, reads, searches,
 * updates and removes them, and emails the chosen reorder contact when a reorder is raised. Every
 * read path sorts with GetSortCriteria and passes its results through ResolveDependencies, which
 * attaches the matching asset and contact loaded across all tenants. A tenant can see a reorder
 * when it owns it or is recorded as its ReceivedByTenant, and the batch create sets
 * ReceivedByTenant when the contact belongs to another tenant. The create paths check for a
 * duplicate asset and normalised order number, store the record, send the email and record a
 * telemetry event.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Services.EmailService;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Domain.Reports.ReorderEmailReport;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.ReorderContacts;
using PribeVio.TESSALink.Model.Reorders;
using PribeVio.TESSALink.Model.Reports.ReorderEmailReport;
using PribeVio.TESSALink.Model.Tenants;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using System.Text;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// The reorder domain service.
    /// </summary>
    /// <seealso cref="PribeVio.Ignite.DomainService{PribeVio.TESSALink.Model.Reorders.Reorder}" />
    /// <seealso cref="PribeVio.TESSALink.Domain.IReorderDomainService" />
    public class ReorderDomainService : DomainService<Reorder>, IReorderDomainService
    {
        private readonly IAssetDomainService _assetDomainService;
        private readonly IEmailDomainService _emailDomainService;
        private readonly IReorderContactDomainService _reorderContactDomainService;
        private readonly IReorderEmailReportDomainService _reorderEmailReportDomainService;
        private readonly IThemeDomainService _themeDomainService;
        /// <summary>
        /// Mail settings are read once at construction, and IsEnabled decides whether
        /// SendReorderEmail does anything.
        /// </summary>
        private readonly EmailServerOptions emailServerOptions;

        /// <summary>
        ///  Initializes a new instance of the <see cref="ReorderDomainService" /> class.
        /// </summary>
        /// <param name="applicationContext">The application context.</param>
        /// <param name="options">The options.</param>
        /// <param name="domainServiceProxy">The domain service proxy.</param>
        /// <param name="applicationMode">The application mode.</param>
        public ReorderDomainService(IApplicationContext applicationContext, IOptions<EmailServerOptions> options, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext)
        {
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            // Only the email service proxy is resolved for the application mode; the other proxies
            // use the default overload.
            _emailDomainService = domainServiceProxy.GetServiceProxy<IEmailDomainService>(applicationMode.Mode);
            _reorderContactDomainService = domainServiceProxy.GetServiceProxy<IReorderContactDomainService>();
            _reorderEmailReportDomainService = domainServiceProxy.GetServiceProxy<IReorderEmailReportDomainService>();
            _themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>();

            // Both the options wrapper and its Value must be present, otherwise construction fails
            // with a TESSALinkException naming the missing argument.
            var so = options ?? throw new TESSALinkException(nameof(options));
            emailServerOptions = so.Value ?? throw new TESSALinkException(nameof(so.Value));
        }

        /// <summary>
        /// Creates the new reorder asynchronous.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="reorder">The reorder.</param>
        /// <returns></returns>
        /// <exception cref="PribeVio.TESSALink.TESSALinkException">Reorder {reorder.OrderNumber} already exists.</exception>
        public async Task<IReorder> CreateNew(string tenantId, IReorder reorder)
        {
            // The start time is taken before the duplicate check, so the reported duration covers
            // the lookup, the insert and the email send.
            var processStart = DateTime.UtcNow;
            // Duplicates are matched within the tenant on the same asset and on the order number
            // compared lower-cased and trimmed, so ' PO-7 ' and 'po-7' collide.
            if (await Repository.Exists(tenantId, x => x.AssetId == reorder.AssetId && x.OrderNumber.ToLower().Trim() == reorder.OrderNumber.ToLower().Trim()))
            {
                throw new TESSALinkException($"Reorder {reorder.OrderNumber} already exists.");
            }

            var newReorder = Reorder.CreateNew(tenantId, reorder);
            await Repository.Add(tenantId, newReorder);

            // The email is built from the caller's reorder, not from the stored entity. It runs
            // before the event is tracked, so if the send throws, the record stays stored and no
            // event is recorded.
            await SendReorderEmail(tenantId, new string[] { reorder.AssetId }, reorder);

            InstrumentReoderCreation("Reoder - Create", tenantId, 1, processStart);

            // ResolveDependencies inner-joins on asset and contact, so First throws if either
            // lookup does not return the new reorder's asset or contact.
            return (await ResolveDependencies(newReorder)).First();
        }

        /// <summary>
        /// Creates the new reorder(s) for the specified assets.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="assetIds">The asset identifiers.</param>
        /// <param name="reorder">The reorder.</param>
        public async Task CreateNew(string tenantId, string[] assetIds, IReorder reorder)
        {

            var processStart = DateTime.UtcNow;

            // The contact is loaded once for the whole batch, and its TenantId decides whether
            // each new reorder is marked as received by another tenant.
            var contact = (ReorderContact)await _reorderContactDomainService.GetById(tenantId, reorder.ContactId);

            foreach (var assetId in assetIds)
            {
                // An asset that already has this normalised order number is skipped with no error,
                // unlike the single-asset overload; this check is made without a tenant argument.
                if (!await Repository.Exists(x => x.AssetId == assetId && x.OrderNumber.ToLower().Trim() == reorder.OrderNumber.ToLower().Trim()))
                {
                    var newReorder = Reorder.CreateNew(tenantId, reorder).SetAssetId(assetId);
                    // When the contact belongs to a different tenant, that tenant is recorded as
                    // ReceivedByTenant, so GetAll, Search and Update let it reach the reorder.
                    if (contact.TenantId != tenantId) newReorder.SetReceivedByTenant(contact.TenantId);
                    await Repository.Add(tenantId, newReorder);
                }
            }

            // The asset count is the number of ids passed in, with skipped duplicates included.
            InstrumentReoderCreation("Asset - Mass Action - Reorder Asset", tenantId, assetIds.Length, processStart);

            // One email covers every asset id passed, including ids skipped as duplicates, and it
            // is sent only after all inserts.
            await SendReorderEmail(tenantId, assetIds, reorder);
        }

        /// <summary>
        /// Records a telemetry event tagged with the tenant, with two metrics prefixed by the event
        /// name. For eventName 'Reoder - Create' and a start 1.2345 s earlier, the metrics are
        /// 'Reoder - Create - Asset Count' and 'Reoder - Create - Duration In Seconds' = 1.23.
        /// </summary>
        private void InstrumentReoderCreation(string eventName, string tenantId, int assetCount, DateTime processStart)
        {
            var properties = new Dictionary<string, string> { { "Tenant Id", tenantId } };
            var metrics = new Dictionary<string, double>
            {
                { $"{eventName} - Asset Count", assetCount },
                { $"{eventName} - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds, 2) }
            };

            Instrumentation.TrackEvent(eventName, properties, metrics);
        }

        /// <summary>
        /// Gets all reorders for the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns></returns>
        public async Task<IReorder[]> GetAll(string tenantId)
        {
            // Returns the reorders the tenant owns plus those it received, in the shared sort
            // order.
            var reorders = await Repository.Find(n => n.TenantId == tenantId || n.ReceivedByTenant == tenantId, GetSortCriteria());
            return await ResolveDependencies(reorders);
        }

        /// <summary>
        /// Gets the reorder by id.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public async Task<IReorder> GetById(string tenantId, string id)
        {
            var reorder = await Repository.FindById(tenantId, id);
            // A missing id yields null rather than an exception, and RemoveById relies on that.
            if (reorder == null) return null;
            return (await ResolveDependencies(reorder)).First();
        }

        /// <summary>
        /// Removes the reorder by id.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <exception cref="PribeVio.TESSALink.TESSALinkNotFoundException">Reorder {id} was not found.</exception>
        public async Task RemoveById(string tenantId, string id)
        {
            // Existence is checked through GetById, so the reorder's asset and contact are also
            // loaded before removal.
            if (await GetById(tenantId, id) == null)
            {
                throw new TESSALinkNotFoundException($"Reorder {id} was not found.");
            }

            await Repository.Remove(tenantId, id);
        }

        /// <summary>
        /// Searches the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <returns></returns>
        public async Task<IReorder[]> Search(string tenantId, ISearchCriteria<Reorder> searchCriteria)
        {
            // The tenant filter is built on the criteria predicate's own parameter, because a
            // lambda body may only use the parameter instance the lambda declares; a fresh
            // parameter would be left unbound.
            Expression<Func<Reorder, bool>> predicate = new SearchCriteriaExpressionBuilder<Reorder>().AddSearchCriteria(searchCriteria).Build();
            var parameter = predicate.Parameters[0];
            var tenantFilter = Expression.OrElse(
                Expression.Equal(Expression.Property(parameter, nameof(Reorder.TenantId)), Expression.Constant(tenantId, typeof(string))),
                Expression.Equal(Expression.Property(parameter, nameof(Reorder.ReceivedByTenant)), Expression.Constant(tenantId, typeof(string))));
            // The combined lambda is criteria AND (TenantId == tenantId OR ReceivedByTenant ==
            // tenantId), and it goes to the repository with the sort order and paging.
            predicate = Expression.Lambda<Func<Reorder, bool>>(Expression.AndAlso(predicate.Body, tenantFilter), parameter);

            var reorders = await Repository.Find(predicate, GetSortCriteria(), searchCriteria.PageSize, searchCriteria.PageNumber);

            // The returned page is filtered again in memory by the same tenant rule, so this step
            // can only shrink a page, never grow it.
            reorders = reorders
                .Where(n => n.TenantId == tenantId || n.ReceivedByTenant == tenantId)
                .ToArray();
            return await ResolveDependencies(reorders);
        }

        /// <summary>
        /// Sends the reorder email.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="assetIds">The asset ids to which to send the email.</param>
        /// <param name="reorder">The reorder.</param>
        /// <returns></returns>
        public async Task SendReorderEmail(string tenantId, string[] assetIds, IReorder reorder)
        {
            // When mail is disabled, the method returns without loading the logo, the contact or
            // the report.
            if (emailServerOptions.IsEnabled)
            {
                var bannerBase64 = await _themeDomainService.GetCurrentBase64Logo(tenantId);

                var contact = await _reorderContactDomainService.GetById(tenantId, reorder.ContactId);

                var rep = new ReorderEmailParameters
                {
                    AssetIds = assetIds,
                    Reorder = reorder
                };

                // The report generator returns bytes, which are decoded with the platform default
                // encoding to get the HTML body.
                var bytes = await _reorderEmailReportDomainService.Generate(tenantId, rep);
                var body = Encoding.Default.GetString(bytes);

                // The [header] placeholder becomes an image that refers to content id html_img0,
                // and the tenant logo is passed as the single entry of the final array in the send
                // call.
                body = body.Replace("[header]", "<img style='height: 50px' alt='' src='cid:html_img0'/>");

                // The only recipient is the reorder contact's email address.
                await _emailDomainService.SendEmail(tenantId, "New Reorder Request Received", new string[] { contact.Email }, body, true, new string[] { bannerBase64 });
            }
        }

        /// <summary>
        /// Updates the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="reorder">The reorder.</param>
        /// <returns></returns>
        public async Task<IReorder> Update(string tenantId, string id, IReorder reorder)
        {
            // CheckForDuplicates receives the id being updated, together with the same asset and
            // normalised order number rule used on creation.
            if (await Repository.CheckForDuplicates(tenantId, id, x => x.AssetId == reorder.AssetId && x.OrderNumber.ToLower().Trim() == reorder.OrderNumber.ToLower().Trim()))
            {
                throw new TESSALinkException($"Reorder {reorder.OrderNumber} already exists.");
            }

            // The reorder is loaded without a tenant so that one received from another tenant can
            // still be found; access is then decided here by owner or receiver.
            var existingReorder = await Repository.FindById(null, id);
            if (existingReorder == null || (existingReorder.TenantId != tenantId && existingReorder.ReceivedByTenant != tenantId))
            {
                throw new TESSALinkNotFoundException($"Reorder {id} was not found.");
            }

            existingReorder = existingReorder.Update(reorder);

            // The reorder is saved under the caller's tenant id, which for a receiving tenant
            // differs from the reorder's TenantId.
            await Repository.Update(tenantId, id, existingReorder);
            return (await ResolveDependencies(existingReorder)).First();
        }

        /// <summary>
        /// Sorts by lower-cased, trimmed order number, then by Status ascending, then by
        /// ReceivedByTenant descending.
        /// </summary>
        private ISortingCriteria<Reorder> GetSortCriteria()
        {
            var sortCriteria = SortingCriteria<Reorder>.CreateNew();
            sortCriteria
                .AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.OrderNumber.ToLower().Trim())
                .AddSortingCriteriaItem(SortingType.ThenByAscending, n => n.Status)
                .AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.ReceivedByTenant);
            return sortCriteria;
        }

        /// <summary>
        /// Loads the distinct assets and contacts for all given reorders in two calls across every
        /// tenant, then attaches them with inner joins. A reorder whose asset or contact is not
        /// returned is dropped from the result.
        /// </summary>
        private async Task<IReorder[]> ResolveDependencies(params IReorder[] reorders)
        {
            var assets = await _assetDomainService.GetByIds(Tenant.Any, reorders.Select(n => n.AssetId).Distinct().ToArray());
            var contacts = await _reorderContactDomainService.GetByIds(Tenant.Any, reorders.Select(n => n.ContactId).Distinct().ToArray());

            // Join keeps the order of the reorders and matches each one against the asset Id read
            // through a cast to DomainEntity.
            reorders = reorders
                .Join(assets, reorder => reorder.AssetId, asset => ((DomainEntity)asset).Id, (reorder, asset) => ((Reorder)reorder).SetAsset((Asset)asset)).ToArray();


            reorders = reorders
                .Join(contacts, reorder => reorder.ContactId, contact => ((DomainEntity)contact).Id, (reorder, contact) => ((Reorder)reorder).SetContact(contact)).ToArray();

            return reorders;
        }
    }
}
