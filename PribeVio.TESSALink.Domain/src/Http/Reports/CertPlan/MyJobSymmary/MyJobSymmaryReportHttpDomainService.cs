/*
 * Generates the MyJobSummary report by posting the input parameters to a remote API and returning
 * the response bytes. The API base URL is chosen once at construction from whether the application
 * context's current user is a government user. Every request carries the injected current user's
 * access token as a bearer header. The template and job-management members throw
 * NotImplementedException when called.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.CertPlan.MyJobSymmary;
using PribeVio.TESSALink.Model.Reports.CertPlan.MyJobSummaryReport;
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http.Reports.CertPlan.MyJobSymmary
{
    /// <summary>
    ///   Domain service for <see cref="IJob">jobs</see> related to the MyJobSummary Report
    /// </summary>
    [ConnectedDomainService]
    public class MyJobSymmaryReportHttpDomainService : DomainService, IMyJobSymmaryReportDomainService
    {

        /// <summary>
        /// This is the source of the access token, which is read again on every request.
        /// </summary>
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        /// <summary>
        /// The base URL is fixed for the lifetime of the instance, so a change in the user's
        /// government status does not affect an existing instance.
        /// </summary>
        private readonly string baseUrl;
        #region Constructor

        /// <summary>
        ///   Initializes a new instance of the <see cref="MyJobSymmaryReportHttpDomainService" /> class.
        /// </summary>
        /// <param name="applicationContext">The application context.</param>
        /// <param name="httpRepository">The http repository.</param>
        /// <param name="currentUser">The current user.</param>
        /// <exception cref="TESSALinkException">
        ///   httpRepository or currentUser cannot be null
        /// </exception>

        public MyJobSymmaryReportHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser)
          : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // The government flag is read from applicationContext.CurrentUser, while the token
            // comes from the separately injected currentUser.
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }
        private string AccessToken
        {
            // Built fresh on each access, so a refreshed token on the current user is picked up by
            // later calls.
            get { return "Bearer " + _currentUser.AccessToken; }
        }


        #endregion

        #region PribeVio.Ignite.Jobs.Reporting.IReportDomainService<PribeVio.TESSALink.Model.Reports.CertPlan.MyJobSummaryReport.IMyJobSummaryReportInputParameters> implementation


        /// <inheritdoc cref="IReportDomainService{T}.TemplateFileName" />
        public string TemplateFileName => throw new NotImplementedException();

        /// <inheritdoc cref="IReportDomainService{T}.Generate(string, T)" />
        public async Task<byte[]> Generate(string tenantId, IMyJobSummaryReportInputParameters inputParameter)
        {
            // For tenant "t1" this posts to baseUrl + "/tenant/t1/report/certPlan/myJobSummary"
            // with the bearer header and returns whatever bytes the repository's Post returns.
            return await _httpRepository.Post(baseUrl + "/tenant/" + tenantId + "/report/certPlan/myJobSummary", AccessToken, inputParameter);
        }

        /// <inheritdoc cref="IReportDomainService{T}.GetTemplate(string)" />
        public Task<byte[]> GetTemplate(string tenantId)
        {
            throw new NotImplementedException();
        }


        #endregion
        #region IJobDomainService implementation

        /// <inheritdoc cref="IJobDomainService.CreateNew(string, IJob)" />
        public Task<IJob> CreateNew(string tenantId, IJob job)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="IJobDomainService.DoWork(string, string, object)" />
        public Task<IJob> DoWork(string tenantId, string name, object parameters)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="IJobDomainService.DoWorkSync(string, string, object)" />
        public Task<IJob> DoWorkSync(string tenantId, string name, object parameters)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="IJobDomainService.RemoveById(string, string)" />
        public Task RemoveById(string tenantId, string id)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="IJobDomainService.Search(string, ISearchCriteria{Job})" />
        public Task<IJob[]> Search(string tenantId, ISearchCriteria<Job> searchCriteria)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc cref="IJobDomainService.Update(string, string, IJob)" />
        public Task<IJob> Update(string tenantId, string id, IJob job)
        {
            throw new NotImplementedException();
        }
        #endregion IJobDomainService implementation

    }
}
