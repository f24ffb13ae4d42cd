/*
 * Sends job and job task operations to the tenant service over HTTP, with routes under
 * /tenant/{tenantId}/jobs and tasks nested beneath a job id. New and changed jobs and tasks are
 * sent as the model interfaces themselves, with no input message. Results come back as
 * MyJobOutputMessage or MyJobTaskOutputMessage and are mapped by ToJob and ToJobTask. Every call
 * carries the current user's bearer token.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.WebApi.Messages.Jobs;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http;

[ConnectedDomainService]
public class JobHttpDomainService : HttpDomainService<MyJob>, IJobDomainService
{
	private readonly IHttpRepository _httpRepository;
	private readonly ICurrentUser _currentUser;
	private readonly string baseUrl;
	private string AccessToken => $"Bearer {_currentUser.AccessToken}";

	public JobHttpDomainService(IOptions<ExternalServiceOptions> options, IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
	{
		_httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
		_currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
		// The first entry in list order supplies the base URL: one named "gov" for government
		// users or "*" otherwise, or one named "tenant". With no match, baseUrl stays null.
		var tenantServiceUri = options.Value.ServiceUris.FirstOrDefault(x => x.ServiceName == (applicationContext.CurrentUser.IsGovUser ? "gov" : "*") || x.ServiceName == "tenant");
		if (tenantServiceUri is not null)
		{
			baseUrl = tenantServiceUri.ServiceBaseUri;
		}
	}

	public async Task<int> CountByUser(string tenantId, string userId)
	{
		// The count is read as a bare int body rather than as a message.
		return await _httpRepository.Get<int>($"{baseUrl}/tenant/{tenantId}/jobs/user/{userId}/count", AccessToken);
	}

	public async Task<IMyJob> CreateNew(string tenantId, IMyJob newJob)
	{
		// The IMyJob passed in is the request body as given; only the response is mapped.
		return (await _httpRepository.Post<IMyJob, MyJobOutputMessage>($"{baseUrl}/tenant/{tenantId}/jobs", AccessToken, newJob)).ToJob();
	}

	public async Task<IMyJobTask> CreateNewTask(string tenantId, string id, IMyJobTask newTask)
	{
		// The id names the parent job, and the task is posted to that job's tasks collection.
		return (await _httpRepository.Post<IMyJobTask, MyJobTaskOutputMessage>($"{baseUrl}/tenant/{tenantId}/jobs/{id}/tasks", AccessToken, newTask)).ToJobTask();
	}

	public async Task<IMyJob> GetById(string tenantId, string id)
	{
		return (await _httpRepository.Get<MyJobOutputMessage>($"{baseUrl}/tenant/{tenantId}/jobs/{id}", AccessToken)).ToJob();
	}

	public async Task<IMyJob[]> GetByUser(string tenantId, string userId)
	{
		return (await _httpRepository.Get<MyJobOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/jobs/user/{userId}", AccessToken)).Select(n => n.ToJob()).ToArray();
	}

	public async Task<IMyJobTask> GetTaskById(string tenantId, string id, string taskId)
	{
		return (await _httpRepository.Get<MyJobTaskOutputMessage>($"{baseUrl}/tenant/{tenantId}/jobs/{id}/tasks/{taskId}", AccessToken)).ToJobTask();
	}

	public async Task<IMyJobTask[]> GetTasksByJobId(string tenantId, string id)
	{
		return (await _httpRepository.Get<MyJobTaskOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/jobs/{id}/tasks", AccessToken)).Select(n => n.ToJobTask()).ToArray();
	}

	public async Task RemoveById(string tenantId, string id)
	{
		await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/jobs/{id}", AccessToken);
	}

	public async Task RemoveTaskById(string tenantId, string jobId, string id)
	{
		// Both ids are needed: jobId picks the job and id picks the task within it.
		await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/jobs/{jobId}/tasks/{id}", AccessToken);
	}

	public async Task<IMyJob> Update(string tenantId, string id, IMyJob myJob)
	{
		return (await _httpRepository.Put<IMyJob, MyJobOutputMessage>($"{baseUrl}/tenant/{tenantId}/jobs/{id}", AccessToken, myJob)).ToJob();
	}

	public async Task<IMyJobTask> UpdateTask(string tenantId, string id, string taskId, IMyJobTask jobTask, bool resolveDependencies = true)
	{
		// The flag travels in the query string, so the default true gives
		// ...?resolveDependencies=True.
		return (await _httpRepository.Put<IMyJobTask, MyJobTaskOutputMessage>($"{baseUrl}/tenant/{tenantId}/jobs/{id}/tasks/{taskId}?resolveDependencies={resolveDependencies}", AccessToken, jobTask)).ToJobTask();
	}
}
