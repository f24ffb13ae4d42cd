/*
 * Exposes the form operations as calls to a remote REST API. Each method builds a tenant-scoped
 * route under a base URL, sends it through the injected HTTP repository with a bearer token, and
 * maps the returned output messages back to form models. The base URL is fixed once when the
 * service is built. The token is re-read from the current user on every request. Several of the
 * writing calls time their request and report the feature name and duration through
 * InstrumentConnectedClientUsage. Status calls turn a FormStatus into a route segment and add a
 * changeAssetStatus query only for Fail. The expression-based Search and Project overloads filter
 * on the client.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.WebApi.Messages.Assets;
using PribeVio.TESSALink.WebApi.Messages.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class FormHttpDomainService : DomainService<Form, FormProjection>, IFormDomainService
    {
        /// <summary>
        /// Supplies the token for every request. It is read through the AccessToken property at
        /// each call rather than copied at construction.
        /// </summary>
        private readonly ICurrentUser _currentUser;
        /// <summary>
        /// Every request in this class goes through this repository. No method here talks to HTTP
        /// directly.
        /// </summary>
        private readonly IHttpRepository _httpRepository;

        /// <summary>
        /// The empty initial value never survives, because the constructor always assigns the final
        /// base URL.
        /// </summary>
        private readonly string baseUrl = string.Empty;

        public FormHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository
            , ICurrentUser currentUser)
            : base(applicationContext)
        {
            // Null dependencies fail here, at construction, with TESSALinkException naming the
            // parameter, rather than at the first request.
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // The choice reads the application context's current user, not the injected
            // _currentUser. Because it runs once, an instance keeps the URL that fit the user
            // present when it was built. For example, a government user gets GovApiBaseUrl for
            // every later route.
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        /// <summary>
        /// Expression-bodied, so it is evaluated on each access. Each request therefore carries
        /// whatever token the current user holds at that moment, prefixed with the Bearer scheme.
        /// </summary>
        private string AccessToken => "Bearer " + _currentUser.AccessToken;

        public async Task<IForm> ChangeStatus(string tenantId, string id, IForm form, bool changeAssetStatus = false)
        {
            // Captured before the request so that the reported duration covers building the
            // message and the whole round trip.
            var processStart = DateTime.UtcNow;
            string statusToPath;

            // Only these three statuses have a route. Any other, such as InProgress, throws before
            // a path is built or a request is sent.
            switch (form.Status)
            {
                case FormStatus.Completed:
                    statusToPath = "complete";
                    break;

                case FormStatus.Pass:
                    statusToPath = "approve";
                    break;

                case FormStatus.Fail:
                    statusToPath = "reject";
                    break;

                default:
                    throw new TESSALinkException("Invalid form status");
            }

            var path = $"{baseUrl}/tenant/{tenantId}/form/{statusToPath}/{id}";

            // Only rejection carries the flag, and the bool formats as "True" or "False". For
            // example, tenant "t1", id "f9", Fail and true give
            // "{baseUrl}/tenant/t1/form/reject/f9?changeAssetStatus=True".
            if (form.Status == FormStatus.Fail)
            {
                path += string.Format("?changeAssetStatus={0}", changeAssetStatus);
            }

            var inputMessage = Message<FormInputMessage>.Create(form as Form);
            var result = await _httpRepository.Put<FormInputMessage, FormOutputMessage>(path
                , AccessToken, inputMessage);

            // Reached only when the Put completes without throwing, so failed requests are never
            // recorded.
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Set Form Status", processStart);
            return result.ToForm();
        }

        /// <summary>
        /// A GET even though it yields a new form. No usage event is recorded for this call.
        /// </summary>
        public async Task<IForm> CreateFromTemplate(string tenantId, string templateId)
        {
            var path = $"{baseUrl}/tenant/{tenantId}/form/createFromTemplate/{templateId}";
            var result = await _httpRepository.Get<FormOutputMessage>(path, AccessToken);
            return result.ToForm();
        }

        public async Task<IForm> CreateNew(string tenantId, IForm form)
        {
            var processStart = DateTime.UtcNow;
            var inputMessage = Message<FormInputMessage>.Create(form as Form);
            var path = $"{baseUrl}/tenant/{tenantId}/form";
            var result = await _httpRepository.Post<FormInputMessage, FormOutputMessage>(path, AccessToken, inputMessage);
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Create New Form", processStart);
            return result.ToForm();
        }

        /// <summary>
        /// This overload names a template instead of sending filled forms. It uses plural segments
        /// and PUT, while the other FillForms overloads use POST. The object response is ignored.
        /// </summary>
        public async Task FillForms(string tenantId, FormStatus formStatus, string formTemplateId, string[] assetIds, bool changeAssetStatus = false)
        {
            var processStart = DateTime.UtcNow;
            string statusToPath;

            // The same three statuses as ChangeStatus are allowed, so anything else throws before
            // the request.
            switch (formStatus)
            {
                case FormStatus.Completed:
                    statusToPath = "completeForms";
                    break;

                case FormStatus.Pass:
                    statusToPath = "approveForms";
                    break;

                case FormStatus.Fail:
                    statusToPath = "rejectForms";
                    break;

                default:
                    throw new TESSALinkException("Invalid form status");
            }

            var inputMessage = new FillFormsInputMessage
            {
                AssetIds = assetIds,
                FormStatus = formStatus,
                FormTemplateId = formTemplateId
            };

            // For example, Pass gives "{baseUrl}/tenant/{tenantId}/form/massAction/approveForms",
            // with no query string.
            var path = $"{baseUrl}/tenant/{tenantId}/form/massAction/{statusToPath}";

            if (formStatus == FormStatus.Fail)
            {
                path += string.Format("?changeAssetStatus={0}", changeAssetStatus);
            }

            await _httpRepository.Put<FillFormsInputMessage, object>(path, AccessToken, inputMessage);
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Mass Action Fill Form", processStart);
        }

        /// <summary>
        /// The body carries one filled form for all the listed assets, plus an optional schedule
        /// that stays null when not given.
        /// </summary>
        public async Task FillForms(string tenantId, FormStatus formStatus, string[] assetIds, IForm filledForm, bool changeAssetStatus = false, AssetSchedule assetSchedule = null)
        {
            var processStart = DateTime.UtcNow;
            var inputMessage = new FillFormsInputMessage
            {
                AssetIds = assetIds,
                FormStatus = formStatus,
                Form = Message<FormInputMessage>.Create(filledForm),
                AssetSchedule = assetSchedule
            };

            // Enum ToString yields the member name. Pass gives ".../massAction/fillForm/Pass",
            // while InProgress leaves the segment empty and the path ends in "fillForm/". No
            // status is rejected here, unlike the switch-based overload.
            var path = $"{baseUrl}/tenant/{tenantId}/form/massAction/fillForm/{(formStatus == FormStatus.InProgress ? string.Empty : formStatus.ToString())}";

            // The same rule as elsewhere: only Fail appends changeAssetStatus.
            if (formStatus == FormStatus.Fail)
            {
                path += string.Format("?changeAssetStatus={0}", changeAssetStatus);
            }

            await _httpRepository.Post<FillFormsInputMessage, object>(path, AccessToken, inputMessage);
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Mass Action Fill Form", processStart);
        }

        /// <summary>
        /// Sends one form per entry in the Forms array rather than a single shared Form. The whole
        /// array is converted in one Create call.
        /// </summary>
        public async Task FillForms(string tenantId, FormStatus formStatus, string[] assetIds, IForm[] filledForms, bool changeAssetStatus = false)
        {
            var processStart = DateTime.UtcNow;
            var inputMessage = new FillFormsInputMessage
            {
                AssetIds = assetIds,
                FormStatus = formStatus,
                Forms = Message<FormInputMessage>.Create(filledForms)
            };

            // Follows the same status segment rule as fillForm, but on the fillTesbenchForms
            // route.
            var path = $"{baseUrl}/tenant/{tenantId}/form/massAction/fillTesbenchForms/{(formStatus == FormStatus.InProgress ? string.Empty : formStatus.ToString())}";

            if (formStatus == FormStatus.Fail)
            {
                path += string.Format("?changeAssetStatus={0}", changeAssetStatus);
            }

            await _httpRepository.Post<FillFormsInputMessage, object>(path, AccessToken, inputMessage);
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Mass Action Fill Form", processStart);
        }

        /// <summary>
        /// Shares the fillForm route with the single-form FillForms overload. It differs only in
        /// adding WorkflowTemplateId to the body and in the usage label it records.
        /// </summary>
        public async Task FillNewWorkflowForms(string tenantId, FormStatus formStatus, string[] assetIds, IForm filledForm, string workflowTemplateId, bool changeAssetStatus = false, AssetSchedule assetSchedule = null)
        {
            var processStart = DateTime.UtcNow;
            var inputMessage = new FillFormsInputMessage
            {
                AssetIds = assetIds,
                FormStatus = formStatus,
                Form = Message<FormInputMessage>.Create(filledForm),
                WorkflowTemplateId = workflowTemplateId,
                AssetSchedule = assetSchedule
            };

            var path = $"{baseUrl}/tenant/{tenantId}/form/massAction/fillForm/{(formStatus == FormStatus.InProgress ? string.Empty : formStatus.ToString())}";

            if (formStatus == FormStatus.Fail)
            {
                path += string.Format("?changeAssetStatus={0}", changeAssetStatus);
            }

            await _httpRepository.Post<FillFormsInputMessage, object>(path, AccessToken, inputMessage);
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Mass Action Fill Workflow Form", processStart);
        }

        /// <summary>
        /// Targets are identified by workflow ids, and AssetIds is left unset in the body.
        /// </summary>
        public async Task FillWorkflowForms(string tenantId, FormStatus formStatus, string[] workflowIds, IForm filledForm, bool changeAssetStatus = false)
        {
            var processStart = DateTime.UtcNow;
            var inputMessage = new FillFormsInputMessage
            {
                FormStatus = formStatus,
                Form = Message<FormInputMessage>.Create(filledForm),
                WorkflowIds = workflowIds
            };
            // The same segment rule as the other fill routes: InProgress gives an empty final
            // segment, and any other status gives its name.
            var path = $"{baseUrl}/tenant/{tenantId}/form/massAction/workflow/fillForm/{(formStatus == FormStatus.InProgress ? string.Empty : formStatus.ToString())}";

            if (formStatus == FormStatus.Fail)
            {
                path += string.Format("?changeAssetStatus={0}", changeAssetStatus);
            }

            await _httpRepository.Post<FillFormsInputMessage, object>(path, AccessToken, inputMessage);
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Mass Action Fill Workflow Form", processStart);
        }

        /// <summary>
        /// The asset ids travel as the POST body, while the template id sits in the URL.
        /// </summary>
        public async Task<IForm[]> GetByAssetAndFormTemplateIds(string tenantId, string[] assetIds, string formTemplateId)
        {
            var path = $"{baseUrl}/tenant/{tenantId}/form/template/{formTemplateId}";
            var jobs = await _httpRepository.Post<string[], FormOutputMessage[]>(path, AccessToken, assetIds);
            // Each output message is mapped in turn, so the result has the same count and order as
            // the server's array.
            return jobs.Select(n => n.ToForm()).ToArray();
        }

        /// <summary>
        /// The asset ids go in the POST body, and the response is mapped the same way as in
        /// GetByIds.
        /// </summary>
        public async Task<IForm[]> GetByAssetIds(string tenantId, string[] assetIds, bool resolveDependencies = true)
        {
            var path = $"{baseUrl}/tenant/{tenantId}/form/getByAssetIds";
            var jobs = await _httpRepository.Post<string[], FormOutputMessage[]>(path, AccessToken, assetIds);
            return jobs.Select(n => n.ToForm()).ToArray();
        }

        public async Task<IForm> GetById(string tenantId, string id)
        {
            // A single-form GET. The id is placed in the path as given, without escaping.
            var path = $"{baseUrl}/tenant/{tenantId}/form/{id}";
            var result = await _httpRepository.Get<FormOutputMessage>(path, AccessToken);
            return result.ToForm();
        }

        public async Task<IForm[]> GetByIds(string tenantId, string[] ids)
        {
            var path = $"{baseUrl}/tenant/{tenantId}/form/getByIds";
            var jobs = await _httpRepository.Post<string[], FormOutputMessage[]>(path, AccessToken, ids);
            return jobs.Select(n => n.ToForm()).ToArray();
        }

        public async Task<IForm[]> GetCompletedWork(string tenantId, string assetId)
        {
            // This is the same asset route family as GetFormsOfAsset, with a fixed
            // "/completedWork" suffix.
            var path = $"{baseUrl}/tenant/{tenantId}/form/asset/{assetId}/completedWork";
            var forms = await _httpRepository.Get<FormOutputMessage[]>(path, AccessToken);
            return forms.Select(n => n.ToForm()).ToArray();
        }

        public async Task<IForm> GetLastFilledForm(string tenantId, string currentFormId)
        {
            // The current form's id selects the route. The returned form is whatever the server
            // answers for it.
            var path = $"{baseUrl}/tenant/{tenantId}/form/getLastFilledForm/{currentFormId}";
            var result = await _httpRepository.Get<FormOutputMessage>(path, AccessToken);
            return result.ToForm();
        }

        public async Task<IForm> GetOrCreateInProgress(string tenantId, string assetId, string templateId, string scheduleId)
        {
            var path = $"{baseUrl}/tenant/{tenantId}/form/getOrCreateInProgress";
            // The three ids travel in the body rather than in the URL.
            var inputMessage = new CreateScheduleFormInputMessage
            {
                AssetId = assetId,
                TemplateId = templateId,
                ScheduleId = scheduleId
            };
            var result = await _httpRepository.Post<CreateScheduleFormInputMessage, FormOutputMessage>(path, AccessToken, inputMessage);
            return result.ToForm();
        }

        public async Task<IFormProjection[]> Project(string tenantId, ISearchCriteria<FormProjection> searchCriteria, bool recursive = false, bool searchAssetCurrentState = false)
        {
            var path = $"{baseUrl}/tenant/{tenantId}/form/project/asset";
            // The criteria object is posted as the body, and the answer is mapped to projections
            // rather than full forms.
            var forms = await _httpRepository.Post<ISearchCriteria<FormProjection>, FormProjectionOutputMessage[]>(path, AccessToken, searchCriteria);
            return forms.Select(n => n.ToFormProjection()).ToArray();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            var processStart = DateTime.UtcNow;
            await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/form/{id}", AccessToken);
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Delete From", processStart);
        }

        public async Task<IForm[]> Search(string tenantId, ISearchCriteria<Form> searchCriteria, bool recursive = false, bool searchAssetCurrentState = false)
        {
            // The query value is the bool's text, for example "?searchAssetCurrentState=False".
            var path = $"{baseUrl}/tenant/{tenantId}/form/search/recursive?searchAssetCurrentState={searchAssetCurrentState}";
            var forms = await _httpRepository.Post<ISearchCriteria<Form>, FormOutputMessage[]>(path, AccessToken, searchCriteria);
            return forms.Select(n => n.ToForm()).ToArray();
        }

        public async Task<int> SearchCount(string tenantId, ISearchCriteria<FormProjection> searchCriteria, bool recursive = false, bool searchAssetCurrentState = false)
        {

            // Only the recursive flag changes the route. For example, recursive false and
            // searchAssetCurrentState true give
            // ".../form/searchCount?searchAssetCurrentState=True".
            string children = recursive ? "/recursive" : string.Empty;
            var path = $"{baseUrl}/tenant/{tenantId}/form/searchCount{children}?searchAssetCurrentState={searchAssetCurrentState}";
            // The answer is read directly as an int, with no output message mapping.
            return await _httpRepository.Post<ISearchCriteria<FormProjection>, int>(path, AccessToken, searchCriteria);
        }

        public async Task<Form> SetAttributesFields(string tenantId, Form form, IAsset asset)
        {
            var processStart = DateTime.UtcNow;
            var path = $"{baseUrl}/tenant/{tenantId}/form/setAttributesFields";
            // The "as" casts yield null when asset is not an Asset, so the body would then carry a
            // null Asset.
            var inputMessage = new SetAttributesInputMessage
            {
                Asset = asset as Asset,
                Form = form
            };
            var result = await _httpRepository.Post<SetAttributesInputMessage, FormOutputMessage>(path, AccessToken, inputMessage);
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Set Form Attribute Fields", processStart);
            return result.ToForm();
        }

        public async Task<IForm> Update(string tenantId, string id, IForm form)
        {
            var processStart = DateTime.UtcNow;
            var path = $"{baseUrl}/tenant/{tenantId}/form/{id}";
            var inputMessage = Message<FormInputMessage>.Create(form as Form);
            // PUT to the form's own id route, the same path GetById reads.
            var result = await _httpRepository.Put<FormInputMessage, FormOutputMessage>(path, AccessToken, inputMessage);
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Update Form", processStart);
            return result.ToForm();
        }

        public async Task<IForm[]> GetByAssetId(string tenantId, string assetId)
        {
            // An empty suffix selects the plain asset route, which returns every form of the asset
            // without a status filter.
            return await GetFormsOfAsset(tenantId, assetId, string.Empty);
        }

        public async Task<IForm[]> GetCompleted(string tenantId, string assetId)
        {
            // The suffix starts with a slash because GetFormsOfAsset appends it directly after the
            // asset id.
            return await GetFormsOfAsset(tenantId, assetId, "/completed");
        }

        public async Task<IForm[]> GetInProgress(string tenantId, string assetId)
        {
            return await GetFormsOfAsset(tenantId, assetId, "/inProgress");
        }

        public async Task<IForm[]> GetPassed(string tenantId, string assetId)
        {
            return await GetFormsOfAsset(tenantId, assetId, "/passed");
        }

        public async Task<IForm[]> GetFailed(string tenantId, string assetId)
        {
            return await GetFormsOfAsset(tenantId, assetId, "/failed");
        }

        /// <summary>
        /// GET /tenant/{tenantId}/form/asset/{assetId}{suffix}, the same route family as
        /// GetCompletedWork.
        /// </summary>
        private async Task<IForm[]> GetFormsOfAsset(string tenantId, string assetId, string suffix)
        {
            var path = $"{baseUrl}/tenant/{tenantId}/form/asset/{assetId}{suffix}";
            var forms = await _httpRepository.Get<FormOutputMessage[]>(path, AccessToken);
            return forms.Select(n => n.ToForm()).ToArray();
        }

        public async Task<IForm[]> GetAll(string tenantId)
        {
            var path = $"{baseUrl}/tenant/{tenantId}/form";
            var forms = await _httpRepository.Get<FormOutputMessage[]>(path, AccessToken);
            return forms.Select(n => n.ToForm()).ToArray();
        }

        public async Task<IForm[]> GetFormsByQueryString(string tenantId, bool resolveDependecies = true)
        {
            // The flag is sent as query text, "True" or "False".
            var path = $"{baseUrl}/tenant/{tenantId}/form/byQueryString?resolveDependecies={resolveDependecies}";
            var forms = await _httpRepository.Get<FormOutputMessage[]>(path, AccessToken);
            return forms.Select(n => n.ToForm()).ToArray();
        }

        public async Task<TaskFeed> GetTaskFeed(string tenantId)
        {
            // The task feed has no message type; the server answers with the model's JSON.
            var path = $"{baseUrl}/tenant/{tenantId}/form/taskFeed";
            // The result is returned as deserialized, without any ToForm style mapping.
            return await _httpRepository.Get<TaskFeed>(path, AccessToken);
        }

        public async Task<IForm[]> Search(string tenantId, System.Linq.Expressions.Expression<Func<Form, bool>> expression, bool recursive = false)
        {
            // An expression cannot travel over HTTP: the forms are read with empty criteria and
            // filtered here.
            var predicate = expression.Compile();
            // The cast is needed because the predicate takes Form but the results are typed IForm.
            // Any element that is not a Form throws InvalidCastException during ToArray.
            return (await Search(tenantId, SearchCriteria<Form>.CreateNew(), recursive)).Where(n => predicate((Form)n)).ToArray();
        }

        public async Task<IFormProjection[]> Project(string tenantId, System.Linq.Expressions.Expression<Func<FormProjection, bool>> expression, bool recursive = false)
        {
            var predicate = expression.Compile();
            // Mirrors the Search overload above: empty criteria, then a local filter. The cast to
            // FormProjection must hold for every element.
            return (await Project(tenantId, SearchCriteria<FormProjection>.CreateNew(), recursive)).Where(n => predicate((FormProjection)n)).ToArray();
        }

        /// <summary>
        /// Updates a batch of forms in one PUT and returns the updated forms, mapped in the
        /// server's order.
        /// </summary>
        public async Task<IForm[]> ChangeOrderAndCustPO(string tenantId, string[] formIds, string order, string custPO)
        {
            var processStart = DateTime.UtcNow;
            var path = $"{baseUrl}/tenant/{tenantId}/form/massAction/changeOrderAndCustPO";
            var inputMessage = new ChangeOrderAndCustPOInputMessage
            {
                FormIds = formIds,
                Order = order,
                CustPO = custPO
            };
            var forms = await _httpRepository.Put<ChangeOrderAndCustPOInputMessage, FormOutputMessage[]>(path, AccessToken, inputMessage);
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Change Order and Cust PO", processStart);
            return forms.Select(n => n.ToForm()).ToArray();
        }

        public async Task RemoveByIds(string tenantId, string[] ids)
        {
            var processStart = DateTime.UtcNow;
            // Deletes in bulk by sending the id list as a PUT body. RemoveById uses a DELETE
            // request instead.
            await _httpRepository.Put<string[], object>($"{baseUrl}/tenant/{tenantId}/form/massAction/removeByIds", AccessToken, ids);
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Delete Forms", processStart);
        }

        public async Task UpdateWorkflowForms(string tenantId, Model.Workflows.Workflow workflow)
        {
            // The workflow model is sent whole: the server needs its id and form list.
            var path = $"{baseUrl}/tenant/{tenantId}/form/workflow/updateForms";
            await _httpRepository.Put<Model.Workflows.Workflow, object>(path, AccessToken, workflow);
        }

        public async Task<IForm> CreateWorkflowNextForm(string tenantId, string newWorkflowId, Asset asset = null)
        {
            // A null asset sends no body; the server then reads the workflow's asset itself.
            var path = $"{baseUrl}/tenant/{tenantId}/form/workflow/{newWorkflowId}/nextForm";
            var result = await _httpRepository.Post<Asset, FormOutputMessage>(path, AccessToken, asset);
            // The null-conditional returns null instead of throwing when the repository yields no
            // form.
            return result?.ToForm();
        }

        public async Task CreateBlackoutFormsWorkflows(string tenantId, IAsset[] assets = null)
        {
            var path = $"{baseUrl}/tenant/{tenantId}/form/massAction/createBlackoutFormsWorkflows";
            // A null array is sent as a null body. Cast throws InvalidCastException at ToArray,
            // before the request, if any element is not an Asset.
            await _httpRepository.Post<Asset[], object>(path, AccessToken, assets?.Cast<Asset>().ToArray());
        }

        public async Task ScrapAssets(string tenantId, IAsset[] assets)
        {
            var processStart = DateTime.UtcNow;
            // Whole asset models are sent, as the server needs their ids and schedules.
            var path = $"{baseUrl}/tenant/{tenantId}/form/massAction/scrapAssets";
            // Follows the same null and cast rules as CreateBlackoutFormsWorkflows, but uses PUT
            // and records a usage event afterwards.
            await _httpRepository.Put<Asset[], object>(path, AccessToken, assets?.Cast<Asset>().ToArray());
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Scrap Assets", processStart);
        }

        public async Task<byte[]> ExportPDFAttachments(string[] formIds)
        {
            // The raw Post overload returns the PDF bytes as they come.
            return await _httpRepository.Post<string[]>($"{baseUrl}/form/exportPDFAttachments", AccessToken, formIds);
        }

        /// <summary>
        /// Builds one telemetry event per call. The eventName, always "ConnectedClient" in this
        /// class, both names the event and prefixes its keys.
        /// </summary>
        private void InstrumentConnectedClientUsage(string eventName, string tenantId, string feature, DateTime processStart)
        {
            // The feature key becomes, for example, "ConnectedClient - Feature Name", holding the
            // label passed by the caller.
            var properties = new Dictionary<string, string>
            {
                { "Tenant Id", tenantId },
                { eventName + " - Feature Name", feature }
            };
            var measurements = new Dictionary<string, double>
            {
                { eventName + " - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds, 2) },
            };
            Instrumentation.TrackEvent(eventName, properties, measurements);
        }
    }
}
