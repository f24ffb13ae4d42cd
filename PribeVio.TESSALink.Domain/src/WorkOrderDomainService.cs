namespace PribeVio.TESSALink.Domain
{
	using System.Linq;
	using System.Threading.Tasks;
	using PribeVio.Ignite;
	using PribeVio.Ignite.Search;
	using PribeVio.Ignite.Sorting;
	using PribeVio.TESSALink.Model.Tenants;
	using PribeVio.TESSALink.Model.WorkOrders;
    using PribeVio.Ignite.Services;
	using System;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using PribeVio.TESSALink.Model.Locations;

	/// <summary>
	/// This is WorkOrder Domain Service class. Its purpose is to perform all business logic related to WorkOrder.
	/// 
	/// Note: This class contains CreateNew, Update, RemoveById methods that allows to Add, Update or Remove WorkOrder(s) from storage.
	/// </summary>
	public class WorkOrderDomainService : DomainService<WorkOrder>, IWorkOrderDomainService
	{
		private readonly ILocationDomainService _locationDomainService;
		private readonly ITenantDomainService _tenantDomainService;

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkOrderDomainService"/> class.
		/// </summary>
		/// <param name="applicationContext">The application context.</param>
		/// <param name="domainServiceProxy">The domain service proxy.</param>
		/// <param name="applicationMode">The application mode.</param>
		public WorkOrderDomainService(IApplicationContext applicationContext, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext)
		{
			this._locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>(applicationMode.Mode, null);
			this._tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode, null);
		}

		/// <summary>
		/// Creates a new WorkOrder.
		/// </summary>
		/// <param name="tenantId">The tenant Id</param>
		/// <param name="workOrder">The WorkOrder input.</param>
		/// <returns></returns>
		public async Task<IWorkOrder> CreateNew(string tenantId, IWorkOrder workOrder)
		{
			// Number uniqueness is checked per tenant, ignoring case and surrounding spaces, so "
			// ab1" and "AB1" count as the same order.
			if (await Repository.Exists(tenantId, n => n.Number.ToLower().Trim() == workOrder.Number.ToLower().Trim()))
			{
				throw new TESSALinkException($"Work Order # {workOrder.Number} already exists.");
			}

			var newWorkOrder = WorkOrder.CreateNew(tenantId, workOrder);

			await Repository.Add(tenantId, newWorkOrder);


			// Re-read through ResolveDependencies so the returned order carries its customer,
			// tenant name and location rather than only the stored fields.
			return (await ResolveDependencies(newWorkOrder)).First();
		}

		/// <summary>
		/// Gets all the WorkOrders.
		/// </summary>
		/// <returns>An array of WorkOrders.</returns>
		public async Task<IWorkOrder[]> GetAll(string tenantId)
		{
			var workOrders = await Repository.Find(n => n.TenantId == tenantId, GetSortCriteria());

			return await ResolveDependencies(workOrders);
		}

		/// <summary>
		/// Gets the WorkOrder by it's unique Id.
		/// </summary>
		/// <param name="id">The Id of WorkOrder.</param>
		/// <returns>The requested WorkOrder.</returns>
		/// <exception cref="TESSALinkNotFoundException">If there is no 
		/// WorkOrder with the provided Id.</exception>
		public async Task<IWorkOrder> GetById(string tenantId, string id)
		{
			var workOrder = await Repository.FindById(tenantId, id);

			return (await ResolveDependencies(workOrder)).First();
		}

		/// <summary>
		/// Gets the WorkOrder by it's unique Number.
		/// </summary>
		/// <param name="number">The Number of WorkOrder.</param>
		/// <returns>The requested WorkOrder.</returns>
		public async Task<IWorkOrder> GetByNumber(string tenantId, string number)
		{
			// Matching uses the same lower-case, trimmed comparison as the duplicate check in
			// CreateNew and Update, so any number accepted there is found here.
			var workOrders = await Repository.Find(tenantId, n => n.Number.ToLower().Trim() == number.ToLower().Trim());

			// FirstOrDefault gives null when no number matches, where GetById uses First.
			return (await ResolveDependencies(workOrders)).FirstOrDefault();
		}

		/// <summary>
		/// Removes the WorkOrder bu it's unique Id.
		/// </summary>
		/// <param name="tenantId">The tenant Id.</param>
		/// <param name="id">The Id of WorkOrder to remove.</param>
		/// <returns></returns>
		/// <exception cref="TESSALinkNotFoundException">If there is no 
		/// WorkOrder with the provided Id.</exception>
		public async Task RemoveById(string tenantId, string id)
		{
			// The stored order is read without resolving its customer, tenant and location, so an
			// order whose references no longer match can still be removed.
			var workOrder = await Repository.FindById(tenantId, id);
			if (workOrder == null)
			{
				throw new TESSALinkNotFoundException($"Work Order {id} was not found.");
			}

			await Repository.Remove(tenantId, id);
		}

		/// <summary>
		/// Searches workOrder that meet provided search criteria.
		/// </summary>
		/// <param name="tenantId">The tenant Id.</param>
		/// <param name="searchCriteria">The search criteria.</param>
		/// <returns>An array of WorkOrders that meet provided search criteria.</returns>
		public async Task<IWorkOrder[]> Search(string tenantId, ISearchCriteria<WorkOrder> searchCriteria)
		{
			Expression<Func<WorkOrder, bool>> expression =
				new SearchCriteriaExpressionBuilder<WorkOrder>()
				.AddSearchCriteria(searchCriteria)
				.Build();

			var workOrders = await Repository.Find(tenantId, expression, GetSortCriteria(), searchCriteria.PageSize, searchCriteria.PageNumber);

			return await ResolveDependencies(workOrders);
		}

		/// <summary>
		/// Updates the WorkOrder by it's unique Id.
		/// </summary>
		/// <param name="tenantId">The tenant Id.</param>
		/// <param name="id">The Id of WorkOrder.</param>
		/// <param name="workOrder">The WorkOrder input.</param>
		/// <returns>The updated WorkOrder</returns>
		/// <exception cref="TESSALinkNotFoundException">If there is no 
		/// WorkOrder with the provided Id.</exception>
		public async Task<IWorkOrder> Update(string tenantId, string id, IWorkOrder workOrder)
		{
			// Runs before the existence check, so a clashing number is reported even when the id
			// itself does not exist.
			if (await Repository.CheckForDuplicates(tenantId, id, x => x.Number.ToLower().Trim() == workOrder.Number.ToLower().Trim()))
			{
				throw new TESSALinkException($"Work Order # {workOrder.Number} already exists.");
			}

			var existingWorkOrder = await Repository.FindById(tenantId, id);
			if (existingWorkOrder == null)
			{
				throw new TESSALinkNotFoundException($"Work Order {id} was not found.");
			}

			// The value returned by Update is what gets stored, so it is reassigned rather than
			// relying on the original instance.
			existingWorkOrder = existingWorkOrder.Update(workOrder);

			await Repository.Update(tenantId, id, existingWorkOrder);

			return (await ResolveDependencies(existingWorkOrder)).First();
		}

		private ISortingCriteria<WorkOrder> GetSortCriteria()
		{
			var sortingCriteria =
				SortingCriteria<WorkOrder>
				.CreateNew();

			// Newest orders come first; GetAll and Search both share this order, which also fixes
			// which rows land on each page in Search.
			sortingCriteria.AddSortingCriteriaItem(SortingType.OrderByDescending, n => n.CreatedDate);

			return sortingCriteria;
		}

		/// <summary>
		/// Each Join below is an inner join, so an order drops out of the result when its
		/// CustomerId, TenantId or LocationId has no match. An order with an empty CustomerId is
		/// therefore removed, and callers using First() then throw.
		/// </summary>
		private async Task<IWorkOrder[]> ResolveDependencies(params IWorkOrder[] workOrders)
		{
			// Customer ids and tenant ids are gathered into one list because both are resolved
			// from the same tenant lookup.
			List<string> tenantIds = workOrders.Where(n => !string.IsNullOrEmpty(n.CustomerId)).Select(n => n.CustomerId).ToList();
			tenantIds.AddRange(workOrders.Where(n => !string.IsNullOrEmpty(n.TenantId)).Select(n => n.TenantId));

			tenantIds = tenantIds.Distinct().ToList();			

			var customers = await _tenantDomainService.GetByIds(tenantIds.ToArray());

			// Locations are fetched across all tenants, since an order's location can belong to a
			// tenant other than the caller's.
			var locations = await _locationDomainService.GetByIds(Tenant.Any, workOrders.Where(n => !string.IsNullOrEmpty(n.LocationId)).Select(n => n.LocationId).Distinct().ToArray(), true);

			workOrders = workOrders.Join(
				customers,
				workOrder => workOrder.CustomerId,
				tenant => tenant.Id,
				(workOrder, customer) => workOrder.SetCustomer(customer)
			).ToArray();

			// Joins on the same customers array because the owning tenant was added to the lookup
			// ids alongside the customer.
			workOrders = workOrders.Join(
				customers,
				workOrder => workOrder.TenantId,
				tenant => tenant.Id,
				(workOrder, tenant) => (IWorkOrder)((DomainEntity)workOrder).SetTenantName(tenant.CorporateContact.Name)
			).ToArray();

			workOrders = workOrders.Join(
				locations,
				workOrder => workOrder.LocationId,
				location => location.Id,
				(workOrder, location) => workOrder.SetLocation(location)
			).ToArray();

			return workOrders;
		}
	}
}
