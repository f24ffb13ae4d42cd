/*
 * Synchronization store contract over untyped documents keyed by tenant and entity id: dynamic,
 * ExpandoObject and IdContentsEntry values rather than DomainEntity types.
 */
namespace PribeVio.Ignite
{
	using PribeVio.Ignite.Domain.Metrics;
	using PribeVio.Ignite.Domain.Synchronization;
	using System.Dynamic;
	using System.Threading.Tasks;

	public interface ISynchronizationRepository
	{
		Task<bool> Exists(string tenantId, string entityId);

		/// <summary>
		/// A single id string binds to the ExpandoObject overload, because C# prefers a match
		/// without params expansion; two or more ids use this array form.
		/// </summary>
		Task<IdContentsEntry[]> Get(string tenantId, params string[] entityIds);

		Task<ExpandoObject> Get(string tenantId, string entityId);

		IgniteDocument[] GetBranchDocuments(string tenantId);

		Task<IMetric[]> GetMetricsDocuments(string tenantId);

		Task<bool> Publish(string tenantId, string entityId, dynamic document);

		Task<bool> Publish(string tenantId, IdContentsEntry[] expandoObjectDocuments, bool convert = false);

		Task Remove(string tenantId, string entityId);

		Task<bool> RunCommand(string tenantId, string command, string documentId);
	}
}
