/*
 * Drives a step-by-step batch setup screen in which each answer reveals the next question and
 * often opens a picker page. Setting certain boolean answers to true starts a background task that
 * loads a list through a domain service and navigates to a page such as FieldDetails,
 * AssetTemplateListView or AssetNumberGenerationView. Those pages receive this view model, or a
 * message, plus commands that call back here on confirm or cancel. The Show*Question properties
 * are computed from the answers, and each setter raises change notifications for the ones it
 * affects. OnGoBack reads those same properties in order to undo the latest answer.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Mobile.Views.Shared;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views
{
	public class CreateBatchViewModel : DomainObject, IViewModel
	{
		private readonly ICurrentSessionService _currentSessionService;
		private readonly ICurrentUser _currentUser;
		private readonly IFormTemplateDomainService _formTemplateDomainService;
		private readonly IJobDomainService _jobDomainService;
		private readonly ILocationDomainService _locationDomainService;
		private readonly ITenantDomainService _tenantDomainService;
		private readonly IUserDomainService _userDomainService;
		private readonly IWorkflowTemplateDomainService _workflowTemplateDomainService;
		/// <summary>
		/// Most yes/no questions are held as a pair of flags (for example _createAssets and
		/// _doNotCreateAssets), so a question is unanswered while both flags are false.
		/// </summary>
		private Model.AssetTemplates.IAssetTemplate _assetTemplate;
		private bool _autoGeneratesAssetNumbers;
		private bool _copyAssetNumberToSerialNumber;
		private bool _createAssets;
		private bool _doNotCopyAssetNumberToSerialNumber;
		private bool _doNotCreateAssets;
		private bool _doNotInspectAssets;
		private bool _enterAssetNumber;
		private bool _inspectAssets;
		private bool _isAssetNumberGenerationCompleted;
		private bool _isForm;
		private bool _isWorkflow;
		private bool _jobBatch;
		private ObservableCollection<IdNameValueObject> _locations = new ObservableCollection<IdNameValueObject>();
		private IdNameValueObject _location;
		private IdNameValueObject _myJob;
		private ObservableCollection<IdNameValueObject> _myJobs = new ObservableCollection<IdNameValueObject>();
		private IdNameValueObject _myJobTask;
		private ObservableCollection<IdNameValueObject> _myJobTasks = new ObservableCollection<IdNameValueObject>();
		private IdNameValueObject _owner;
		private ObservableCollection<IdNameValueObject> _owners = new ObservableCollection<IdNameValueObject>();
		private bool _pinBatch;
		private IdNameValueObject _template;
		private ObservableCollection<IdNameValueObject> _templates = new ObservableCollection<IdNameValueObject>();

		/// <summary>
		/// Resolves one proxy per domain service and wires every command to its handler.
		/// LoadMyJobTasksCommand and LoadTemplatesCommand get no value here.
		/// </summary>
		public CreateBatchViewModel(ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
		{
			_currentUser = currentUser;
			_currentSessionService = currentSessionService;
			_formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(currentSessionService.GetUseConnectedServices());
			// The job service is always requested with true, while the other services follow the
			// session's GetUseConnectedServices setting.
			_jobDomainService = domainServiceProxy.GetServiceProxy<IJobDomainService>(true);
			_locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>(currentSessionService.GetUseConnectedServices());
			_tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(currentSessionService.GetUseConnectedServices());
			_userDomainService = domainServiceProxy.GetServiceProxy<IUserDomainService>(currentSessionService.GetUseConnectedServices());
			_workflowTemplateDomainService = domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>(currentSessionService.GetUseConnectedServices());
			CancelCommand = new RelayCommandAsync(async () => await OnCancel());
			ClearCommand = new RelayCommand(OnClear);
			CreateCommand = new RelayCommandAsync(async () => await OnCreate());
			GoBackCommand = new RelayCommandAsync(async () => await OnGoBack());
			LoadLocationsCommand = new AsyncCommand(async () => await OnLoadLocations());
			LoadOwnersCommand = new AsyncCommand(async () => await OnLoadOwners());
			LocationSelectedCommand = new RelayCommandAsync(async () => await OnLocationSelected());
			OwnerSelectedCommand = new RelayCommandAsync(async () => await OnOwnerSelected());
			SearchAssetTemplateCommand = new RelayCommandAsync(async () => await OnSearchAssetTemplate());
			LoadMyJobsCommand = new AsyncCommand(async() => await OnLoadMyJobs());
			MyJobSelectedCommand = new RelayCommandAsync(async () => await OnMyJobSelected());
			LocationCancelCommand = new RelayCommandAsync(async () => await OnLocationCancel());
			OwnerCancelCommand = new RelayCommandAsync(async () => await OnOwnerCancel());
			MyJobTaskCancelCommand = new RelayCommandAsync(async () => await OnMyJobTaskCancel());
			MyJobCancelCommand = new RelayCommandAsync(async () => await OnMyJobCancel());
			AssetNumberGenerationSelectedCommand = new RelayCommandAsync(async () => await OnAssetNumberGenerationSelected());
			AssetNumberGenerationCancelCommand = new RelayCommandAsync(async () => await OnAssetNumberGenerationCancel());
			TemplateCancelCommand = new RelayCommandAsync(async () => await OnTemplateCancel());
			TemplateConfirmCommand = new RelayCommand(OnTemplateConfirm);

			// Scopes and application mode are read once at construction, so changes made later in
			// the session are not reflected until a new instance is built.
			CanCreateAsset = _currentUser.HasScope("create:asset");
			CanCreateForm = _currentUser.HasScope("create:form");
			CanUseJob = currentSessionService.CurrentApplicationMode.Mode == ApplicationMode.Online;
		}
		
		/// <summary>
		/// Joins prefix, start value and suffix, for example "A-" + "100" + "" gives "A-100". It is
		/// null while there is no model or StartAt is empty, and a null prefix or suffix joins as
		/// empty text.
		/// </summary>
		public string AssetNumber => AssetNumberGenerationModel != null && string.IsNullOrEmpty(AssetNumberGenerationModel.StartAt) == false
																		  ? AssetNumberGenerationModel.Prefix + AssetNumberGenerationModel.StartAt + AssetNumberGenerationModel.Suffix
																		  : null;

		public ICommand AssetNumberGenerationCancelCommand { get; set; }

		public AssetNumberGenerationModel AssetNumberGenerationModel { get; set; }

		public ICommand AssetNumberGenerationSelectedCommand { get; set; }

		public Model.AssetTemplates.IAssetTemplate AssetTemplate
		{
			get => _assetTemplate;
			set
			{
				// The template choice decides whether the auto-generate question can appear, so
				// that property is re-announced after every set.
				SetProperty(ref _assetTemplate, value);

				OnPropertyChanged(nameof(ShowAutoGenerateAssetNumberQuestion));
			}
		}

		public bool AutoGeneratesAssetNumbers
		{
			get => _autoGeneratesAssetNumbers;
			set
			{
				// The guard makes repeated sets of the same value do nothing, so the generation
				// page is not opened twice.
				if (_autoGeneratesAssetNumbers != value)
				{
					SetProperty(ref _autoGeneratesAssetNumbers, value);

					OnPropertyChanged(nameof(ShowAutoGenerateAssetNumberQuestion));

					if (value == true)
					{
						// A fresh model is created before navigating so that the generation page
						// never edits values left from an earlier run. Setting false opens
						// nothing.
						Task.Run(async () =>
						{
							AssetNumberGenerationModel = new AssetNumberGenerationModel();

							await OpenAssetNumberGenerationView();
						});
					}
				}
			}
		}

		public ICommand CancelCommand { get; set; }

		public bool CanCreateAsset { get; private set; }

		public bool CanCreateForm { get; private set; }

		public bool CanUseJob { get; set; }

		public ICommand ClearCommand { get; set; }

		public bool CopyAssetNumberToSerialNumber
		{
			get => _copyAssetNumberToSerialNumber;
			set
			{
				if (_copyAssetNumberToSerialNumber != value)
				{
					SetProperty(ref _copyAssetNumberToSerialNumber, value);

					OnPropertyChanged(nameof(ShowCopyAssetNumberToSerialNumberQuestion));

					// Both answers to the copy question, this one and
					// DoNotCopyAssetNumberToSerialNumber, lead on to the owner picker.
					if (value == true)
					{
						Task.Run(async () => await OpenOwnerSelection());
					}
				}
			}
		}

		public bool CreateAssets
		{
			get => _createAssets;
			set
			{
				if (_createAssets != value)
				{
					SetProperty(ref _createAssets, value);

					OnPropertyChanged(nameof(ShowCreateAssetsQuestion));

					if (value == true)
					{
						// The asset template list receives this view model, so the template chosen
						// there lands in AssetTemplate.
						Task.Run(async () => await App.BackgroundProcessingService.Navigate<AssetTemplateListView>(this));
					}
				}
			}
		}

		public ICommand CreateCommand { get; set; }

		public bool DoNotCopyAssetNumberToSerialNumber
		{
			get => _doNotCopyAssetNumberToSerialNumber;
			set
			{
				if (_doNotCopyAssetNumberToSerialNumber != value)
				{
					SetProperty(ref _doNotCopyAssetNumberToSerialNumber, value);

					OnPropertyChanged(nameof(ShowCopyAssetNumberToSerialNumberQuestion));

					if (value == true)
					{
						Task.Run(async () => await OpenOwnerSelection());
					}
				}
			}
		}

		public bool DoNotCreateAssets
		{
			get => _doNotCreateAssets;
			set
			{
				// Unlike CreateAssets there is no equality guard and no navigation. A true value
				// hides the create question and can show the inspect question without a location.
				SetProperty(ref _doNotCreateAssets, value);

				OnPropertyChanged(nameof(ShowCreateAssetsQuestion));
				OnPropertyChanged(nameof(ShowInspectQuestion));
			}
		}

		public bool DoNotInspectAssets
		{
			get => _doNotInspectAssets;
			set
			{
				// Also refreshes IsReady, because declining inspection is enough to make the batch
				// ready.
				SetProperty(ref _doNotInspectAssets, value);

				OnPropertyChanged(nameof(ShowInspectQuestion));
				OnPropertyChanged(nameof(IsReady));
			}
		}

		public bool EnterAssetNumber
		{
			get => _enterAssetNumber;
			set
			{
				// Choosing to enter numbers by hand hides the auto-generate question and can
				// reveal the copy question straight away.
				SetProperty(ref _enterAssetNumber, value);

				OnPropertyChanged(nameof(ShowAutoGenerateAssetNumberQuestion));
				OnPropertyChanged(nameof(ShowCopyAssetNumberToSerialNumberQuestion));
			}
		}

		public ICommand GoBackCommand { get; set; }

		public bool InspectAssets
		{
			get => _inspectAssets;
			set
			{
				// Answering yes hides the inspect question and opens the form-or-workflow
				// question.
				SetProperty(ref _inspectAssets, value);

				OnPropertyChanged(nameof(ShowInspectQuestion));
				OnPropertyChanged(nameof(ShowFormWorkflowQuestion));
			}
		}

		public bool IsAssetNumberGenerationCompleted
		{
			get => _isAssetNumberGenerationCompleted;
			set
			{
				// Completion is what reveals the copy question on the auto-generate path. OnGoBack
				// sets it back to false to reopen the generation page.
				SetProperty(ref _isAssetNumberGenerationCompleted, value);

				OnPropertyChanged(nameof(ShowCopyAssetNumberToSerialNumberQuestion));
			}
		}

		public bool IsForm
		{
			get => _isForm;
			set
			{
				if (_isForm != value)
				{
					SetProperty(ref _isForm, value);

					OnPropertyChanged(nameof(ShowFormWorkflowQuestion));

					if (value == true)
					{
						// Templates are loaded before the picker opens because
						// OpenTemplateSelection passes the Templates collection as it is at that
						// moment.
						Task.Run(async () =>
						{
							await OnLoadTemplates();

							await OpenTemplateSelection();
						});
					}
				}
			}
		}

		/// <summary>
		/// Ready when inspection is declined or a template has been picked. Template's own setter
		/// does not raise this, so the handlers raise it explicitly.
		/// </summary>
		public bool IsReady => DoNotInspectAssets || Template != null;

		public bool IsValid => true;

		public bool IsWorkflow
		{
			get => _isWorkflow;
			set
			{
				if (_isWorkflow != value)
				{
					SetProperty(ref _isWorkflow, value);

					OnPropertyChanged(nameof(ShowFormWorkflowQuestion));

					if (value == true)
					{
						// Same flow as IsForm. OnLoadTemplates picks the workflow service because
						// IsForm is false on this path.
						Task.Run(async () =>
						{
							await OnLoadTemplates();

							await OpenTemplateSelection();
						});
					}
				}
			}
		}

		public bool JobBatch
		{
			get => _jobBatch;
			set
			{
				if (_jobBatch != value)
				{
					SetProperty(ref _jobBatch, value);

					OnPropertyChanged(nameof(ShowPinJobQuestion));

					// Jobs are awaited first because the Field is built with the MyJobs collection
					// as it stands, and OnLoadMyJobs replaces that collection rather than filling
					// it.
					if (_jobBatch == true)
					{
						Task.Run(async () =>
						{
							await OnLoadMyJobs();

							await App.BackgroundProcessingService.Navigate<FieldDetails>(this,
																						 "MyJob",
																						 "Job",
																						 true,
																						 false,
																						 LoadMyJobsCommand,
																						 new Field { DependentRecords = MyJobs },
																						 false,
																						 false,
																						 MyJobSelectedCommand,
																						 MyJobCancelCommand,
																						 MyJobCancelCommand);
						});
					}
				}
			}
		}

		public IAsyncCommand LoadLocationsCommand { get; set; }

		public ICommand LoadMyJobsCommand { get; set; }

		public ICommand LoadMyJobTasksCommand { get; set; }

		public IAsyncCommand LoadOwnersCommand { get; set; }

		public ICommand LoadTemplatesCommand { get; set; }

		public IdNameValueObject Location
		{
			get => _location;
			set
			{
				SetProperty(ref _location, value);

				// A chosen location is one of the two ways to reach the inspect question.
				OnPropertyChanged(nameof(ShowInspectQuestion));
			}
		}

		public ICommand LocationCancelCommand { get; set; }

		public ObservableCollection<IdNameValueObject> Locations
		{
			get => _locations;
			set => SetProperty(ref _locations, value);
		}

		public ICommand LocationSelectedCommand { get; set; }

		public IdNameValueObject MyJob
		{
			get => _myJob;
			set => SetProperty(ref _myJob, value);
		}

		/// <summary>
		/// Passed as both the cancel and the back command of the job picker.
		/// </summary>
		public RelayCommandAsync MyJobCancelCommand { get; private set; }

		public ObservableCollection<IdNameValueObject> MyJobs
		{
			get => _myJobs;
			set => SetProperty(ref _myJobs, value);
		}

		public ICommand MyJobSelectedCommand { get; set; }

		public IdNameValueObject MyJobTask
		{
			get => _myJobTask;
			set
			{
				SetProperty(ref _myJobTask, value);

				// Picking a task is the job-batch route to the create-assets question, the same
				// role PinBatch plays.
				OnPropertyChanged(nameof(ShowCreateAssetsQuestion));
			}
		}

		public RelayCommandAsync MyJobTaskCancelCommand { get; private set; }

		public ObservableCollection<IdNameValueObject> MyJobTasks
		{
			get => _myJobTasks;
			set => SetProperty(ref _myJobTasks, value);
		}

		public IdNameValueObject Owner
		{
			get => _owner;
			set => SetProperty(ref _owner, value);
		}

		public ICommand OwnerCancelCommand { get; set; }

		public ObservableCollection<IdNameValueObject> Owners
		{
			get => _owners;
			set => SetProperty(ref _owners, value);
		}

		public ICommand OwnerSelectedCommand { get; set; }

		public bool PinBatch
		{
			get => _pinBatch;
			set
			{
				SetProperty(ref _pinBatch, value);

				// Pinning hides the pin/job question and opens the create-assets question.
				OnPropertyChanged(nameof(ShowPinJobQuestion));
				OnPropertyChanged(nameof(ShowCreateAssetsQuestion));
			}
		}

		public ICommand SearchAssetTemplateCommand { get; set; }

		/// <summary>
		/// Appears after an asset template is chosen, until the user chooses either auto-generation
		/// or manual entry.
		/// </summary>
		public bool ShowAutoGenerateAssetNumberQuestion => AssetTemplate != null && AutoGeneratesAssetNumbers == false && EnterAssetNumber == false;

		/// <summary>
		/// Appears once a number source is settled, either manual entry or completed generation,
		/// until copy or do-not-copy is answered. For example, EnterAssetNumber true with both copy
		/// flags false gives true.
		/// </summary>
		public bool ShowCopyAssetNumberToSerialNumberQuestion => CopyAssetNumberToSerialNumber == false && DoNotCopyAssetNumberToSerialNumber == false && (EnterAssetNumber == true || IsAssetNumberGenerationCompleted == true);

		/// <summary>
		/// Appears after pinning or picking a job task, until the create question is answered. For
		/// example, PinBatch true with CreateAssets and DoNotCreateAssets false gives true.
		/// </summary>
		public bool ShowCreateAssetsQuestion => CreateAssets == false && DoNotCreateAssets == false && (PinBatch == true || MyJobTask != null);

		/// <summary>
		/// Appears after the user agrees to inspect, until form or workflow is chosen.
		/// </summary>
		public bool ShowFormWorkflowQuestion => InspectAssets == true && IsForm == false && IsWorkflow == false;

		/// <summary>
		/// Appears after declining asset creation or after picking a location, until inspect or
		/// do-not-inspect is answered.
		/// </summary>
		public bool ShowInspectQuestion => InspectAssets == false && DoNotInspectAssets == false && (DoNotCreateAssets == true || Location != null);

		/// <summary>
		/// The first question, shown until either a pinned or a job batch is chosen.
		/// </summary>
		public bool ShowPinJobQuestion => PinBatch == false && JobBatch == false;

		public IdNameValueObject Template
		{
			get => _template;
			set => SetProperty(ref _template, value);
		}

		public ICommand TemplateCancelCommand { get; set; }

		public ICommand TemplateConfirmCommand { get; set; }

		public ObservableCollection<IdNameValueObject> Templates
		{
			get => _templates;
			set => SetProperty(ref _templates, value);
		}

		/// <summary>
		/// Only the owner list is loaded up front, and the arguments are ignored. Other lists load
		/// when their question is answered.
		/// </summary>
		public async Task Load(params object[] values)
		{
			await OnLoadOwners();
		}

		private async Task OnAssetNumberGenerationCancel()
		{
			// The page is left first, then the partial model values are cleared and both
			// number-source answers reset, which brings back the auto-generate question.
			await App.BackgroundProcessingService.GoBack();

			if (AssetNumberGenerationModel != null)
			{
				AssetNumberGenerationModel.Clear();
			}

			AutoGeneratesAssetNumbers = false;
			EnterAssetNumber = false;

			// AssetNumber is computed from the model, so it has to be re-announced by hand after
			// the model changes.
			OnPropertyChanged(nameof(AssetNumber));
		}

		private async Task OnAssetNumberGenerationSelected()
		{
			// The model was edited on the generation page, so only the completion flag and the
			// derived AssetNumber need announcing here.
			IsAssetNumberGenerationCompleted = true;

			OnPropertyChanged(nameof(AssetNumber));
		}

		private async Task OnCancel()
		{
			await App.BackgroundProcessingService.GoBack();
		}

		/// <summary>
		/// Resets every answer. Setters only navigate when given true, so assigning false here
		/// never opens a page.
		/// </summary>
		private void OnClear()
		{
			Template = null;
			IsForm = false;
			IsWorkflow = false;
			InspectAssets = false;
			DoNotInspectAssets = false;
			Location = null;
			Owner = null;
			CopyAssetNumberToSerialNumber = false;
			DoNotCopyAssetNumberToSerialNumber = false;
			AssetNumberGenerationModel = null;
			IsAssetNumberGenerationCompleted = false;
			AutoGeneratesAssetNumbers = false;
			EnterAssetNumber = false;
			AssetTemplate = null;
			CreateAssets = false;
			DoNotCreateAssets = false;
			MyJobTask = null;
			MyJob = null;
			JobBatch = false;
			PinBatch = false;

			// Template's setter does not raise IsReady, so it is raised once at the end.
			OnPropertyChanged(nameof(IsReady));
		}

		/// <summary>
		/// Hands this view model to the batch list page.
		/// </summary>
		private async Task OnCreate()
		{
			await App.BackgroundProcessingService.Navigate<BatchListView>(this);
		}

		/// <summary>
		/// Steps back one question. It checks the visible question from earliest to latest and
		/// undoes the answer that led to it, or reopens the picker that produced it. With no batch
		/// kind chosen, or when nothing matches, it leaves the page.
		/// </summary>
		private async Task OnGoBack()
		{
			if (PinBatch == false && JobBatch == false)
			{
				await App.BackgroundProcessingService.GoBack();
			}
			else if (ShowCreateAssetsQuestion == true)
			{
				// For a pinned batch every answer so far is reset, which shows the pin/job
				// question again. For a job batch the task picker is reopened instead.
				if (PinBatch == true)
				{
					AssetTemplate = null;
					CreateAssets = false;
					DoNotCreateAssets = false;
					PinBatch = false;
					JobBatch = false;
				}
				else if (JobBatch == true)
				{
					await OnMyJobSelected();
				}
			}
			else if (ShowAutoGenerateAssetNumberQuestion == true)
			{
				// The auto-generate question shows because a template is set, so stepping back
				// reopens the template list.
				await OnSearchAssetTemplate();
			}
			else if (ShowCopyAssetNumberToSerialNumberQuestion == true)
			{
				// On the auto-generate path, clearing completion and reopening the generation page
				// returns to that step. On the manual path both source flags are reset, so the
				// auto-generate question returns.
				if (AutoGeneratesAssetNumbers == true)
				{
					IsAssetNumberGenerationCompleted = false;

					await OpenAssetNumberGenerationView();
				}
				else
				{
					AutoGeneratesAssetNumbers = false;
					EnterAssetNumber = false;
				}
			}
			else if (ShowInspectQuestion == true)
			{
				// When assets are being created the location step came last, so it is reopened
				// through OnOwnerSelected, which needs Owner to be set. Otherwise the create
				// answer is reset.
				if (CreateAssets == true)
				{
					await OnOwnerSelected();
				}
				else if (DoNotCreateAssets == true)
				{
					AssetTemplate = null;
					CreateAssets = false;
					DoNotCreateAssets = false;
				}
			}
			else if (ShowFormWorkflowQuestion == true)
			{
				// Resetting both inspect flags brings the inspect question back.
				InspectAssets = false;
				DoNotInspectAssets = false;
			}
			else if (IsReady == true)
			{
				// When inspecting, the template picker reopens. When inspection was declined, that
				// answer is reset.
				if (InspectAssets == true)
				{
					await OpenTemplateSelection();
				}
				else if (DoNotInspectAssets == true)
				{
					InspectAssets = false;
					DoNotInspectAssets = false;
				}
			}
			else
			{
				await App.BackgroundProcessingService.GoBack();
			}
		}

		private async Task OnLoadLocations()
		{
			// Locations belong to an owner, so nothing is loaded without one. An empty or null
			// result clears the previous list.
			if (!string.IsNullOrEmpty(Owner?.Id))
			{
				// The flat search result is turned into tree nodes for the tree-view location
				// picker built in OnOwnerSelected.
				Model.Locations.ILocation[] locations = await _locationDomainService.Search(Owner.Id, SearchCriteria<Model.Locations.Location>.CreateNew(), false);

				if (locations != null
					&& locations.Any())
				{
					ObservableCollection<IdNameValueObject> treeNode = Model.Locations.LocationNode.BuildTreeNodes(new ObservableCollection<Model.Locations.ILocation>(locations));

					Locations = treeNode;
				}
				else
				{
					Locations = new ObservableCollection<IdNameValueObject>();
				}
			}
		}

		private async Task OnLoadMyJobs()
		{
			// Jobs are keyed by the internal user record, so that record is looked up by the
			// authentication provider id first and its entity Id is used.
			IUser user = await _userDomainService.GetByAuthenticationProviderUserId(_currentUser.TenantId, _currentUser.AuthenticationProviderId, false);
			IMyJob[] myJobs = await _jobDomainService.GetByUser(_currentUser.TenantId, (user as DomainEntity).Id);

			// An empty or null result leaves MyJobs with its previous contents.
			if (myJobs != null
				&& myJobs.Any())
			{
				MyJobs = new ObservableCollection<IdNameValueObject>(myJobs.Select(x => IdNameValueObject.CreateNew((x as DomainEntity).Id, x.Name)));
			}
		}

		private async Task OnLoadMyJobTasks()
		{
			// Tasks are only fetched when a job with an id is selected. An empty result keeps the
			// previous task list, and each task is named by its Title.
			if (!string.IsNullOrEmpty(MyJob?.Id))
			{
				IMyJobTask[] approvalRequests = await _jobDomainService.GetTasksByJobId(_currentUser.TenantId, MyJob.Id);

				if (approvalRequests != null
					&& approvalRequests.Any())
				{
					MyJobTasks = new ObservableCollection<IdNameValueObject>(approvalRequests.Select(x => IdNameValueObject.CreateNew((x as DomainEntity).Id, x.Title)));
				}
			}
		}

		private async Task OnLoadOwners()
		{
			// Owners are the tenant's customers, each shown by its corporate contact's name. An
			// empty result leaves Owners unchanged.
			Model.Tenants.ITenantProjection[] customers = await _tenantDomainService.ProjectCustomers(_currentUser.TenantId, SearchCriteria<Model.Tenants.TenantProjection>.CreateNew(), true, false);

			if (customers != null && customers.Any())
			{
				Owners = new ObservableCollection<IdNameValueObject>(customers.Select(x => IdNameValueObject.CreateNew(x.Id, x.CorporateContact.Name)));
			}
		}

		private async Task OnLoadTemplates()
		{
			// The form flag picks the form template service, and anything else uses the workflow
			// service. Either way an empty result keeps the previous Templates.
			if (IsForm == true)
			{
				Model.FormTemplates.IFormTemplate[] formTemplates = await _formTemplateDomainService.GetAll(_currentUser.TenantId, false);

				if (formTemplates != null && formTemplates.Any())
				{
					Templates = new ObservableCollection<IdNameValueObject>(formTemplates.Select(x => IdNameValueObject.CreateNew(x.Id, x.Name)));
				}
			}
			else
			{
				Model.WorkflowTemplates.IWorkflowTemplate[] workflowTemplates = await _workflowTemplateDomainService.GetAll(_currentUser.TenantId, false);

				if (workflowTemplates != null && workflowTemplates.Any())
				{
					Templates = new ObservableCollection<IdNameValueObject>(workflowTemplates.Select(x => IdNameValueObject.CreateNew(x.Id, x.Name)));
				}
			}
		}

		private async Task OnLocationCancel()
		{
			// Cancelling the location picker steps back to the owner picker rather than to the
			// question page.
			Location = null;

			await App.BackgroundProcessingService.GoBack();
			await OpenOwnerSelection();
		}

		private async Task OnLocationSelected()
		{
			if (Location != null)
			{
				// The location is cached only when the session remembers the last owner and
				// location. Confirming with no location reopens the owner picker.
				if (_currentSessionService.RememberLastOwnerAndLocation)
				{
					_currentSessionService.SetLocationCache(Location);
				}
			}
			else
			{
				await OpenOwnerSelection();
			}
		}

		private async Task OnMyJobCancel()
		{
			// Clearing both batch flags brings back the first pin/job question.
			MyJob = null;
			PinBatch = false;
			JobBatch = false;

			await App.BackgroundProcessingService.GoBack();
		}

		private async Task OnMyJobSelected()
		{
			if (MyJob != null)
			{
				// The Field is created inside the second delegate, so it reads MyJobTasks when
				// that delegate runs. No selection command is passed, unlike the job and location
				// pickers.
				await App.BackgroundProcessingService.Run(async () => await OnLoadMyJobTasks(),
														  async () => await App.BackgroundProcessingService.Navigate<FieldDetails>(this,
																																   "MyJobTask",
																																   "Task",
																																   true,
																																   false,
																																   LoadMyJobTasksCommand,
																																   new Field { DependentRecords = MyJobTasks },
																																   false,
																																   false,
																																   null,
																																   MyJobTaskCancelCommand,
																																   MyJobTaskCancelCommand));
			}
		}

		private async Task OnMyJobTaskCancel()
		{
			// Clears the task, leaves the task picker and reopens the job picker with the current
			// MyJobs without reloading them.
			MyJobTask = null;

			await App.BackgroundProcessingService.GoBack();
			await App.BackgroundProcessingService.Navigate<FieldDetails>(this,
																		 "MyJob",
																		 "Job",
																		 true,
																		 false,
																		 LoadMyJobsCommand,
																		 new Field { DependentRecords = MyJobs },
																		 false,
																		 false,
																		 MyJobSelectedCommand,
																		 MyJobCancelCommand,
																		 MyJobCancelCommand);
		}

		private async Task OnOwnerCancel()
		{
			// Leaves the owner picker, then clears the owner and both copy answers, which makes
			// the copy question visible again.
			await App.BackgroundProcessingService.GoBack();

			Owner = null;
			CopyAssetNumberToSerialNumber = false;
			DoNotCopyAssetNumberToSerialNumber = false;
		}

		private async Task OnOwnerSelected()
		{
			if (Owner != null)
			{
				// The owner is cached under the same session setting as locations. A null owner
				// does nothing, so no location picker opens.
				if (_currentSessionService.RememberLastOwnerAndLocation)
				{
					_currentSessionService.SetOwnerCache(Owner);
				}

				await App.BackgroundProcessingService.Run(async () => await OnLoadLocations(),
														  async () =>
														  {
															  // A cached location is only used when none has been
															  // picked yet, so an earlier choice survives
															  // reopening the picker.
															  if (Location == null && _currentSessionService.RememberLastOwnerAndLocation)
															  {
																  Location = _currentSessionService.GetCachedLocation();
															  }

															  // Built inside the second delegate, so
															  // DependentRecords takes the Locations collection
															  // that OnLoadLocations just assigned.
															  await App.BackgroundProcessingService.Navigate<FieldDetails>(this,
																														   "Location",
																														   "Select a Location for these assets:",
																														   true,
																														   false,
																														   LoadLocationsCommand,
																														   new Field { DependentRecords = Locations, ShowAsTreeView = true, TreeViewItemIcon = (ImageSource)"Location.png" },
																														   false,
																														   false,
																														   LocationSelectedCommand,
																														   LocationCancelCommand,
																														   LocationCancelCommand);
														  });
			}
		}

		private async Task OnSearchAssetTemplate()
		{
			// Reopens the asset template list, used when stepping back to the template choice.
			await App.BackgroundProcessingService.Navigate<AssetTemplateListView>(this);
		}

		private async Task OnTemplateCancel()
		{
			// Resets the template and the form/workflow choice, which brings the form-or-workflow
			// question back.
			await App.BackgroundProcessingService.GoBack();

			Template = null;
			IsForm = false;
			IsWorkflow = false;

			OnPropertyChanged(nameof(IsReady));
		}

		private void OnTemplateConfirm()
		{
			// The picker sets Template directly, whose setter does not raise IsReady, so
			// confirming only refreshes it.
			OnPropertyChanged(nameof(IsReady));
		}

		private async Task OpenAssetNumberGenerationView()
		{
			// The generation page gets a message holding the shared model and the two callbacks
			// instead of this view model. Edits made there therefore land in
			// AssetNumberGenerationModel.
			AssetNumberGenerationViewModelMessage assetNumberGenerationViewModelMessage = new AssetNumberGenerationViewModelMessage
																						  {
																							  AssetNumberGenerationModel = AssetNumberGenerationModel,
																							  CancelCommand = AssetNumberGenerationCancelCommand,
																							  ConfirmCommand = AssetNumberGenerationSelectedCommand
																						  };

			await App.BackgroundProcessingService.Navigate<AssetNumberGenerationView>(assetNumberGenerationViewModelMessage);
		}

		private async Task OpenOwnerSelection()
		{
			// A cached owner is used only when none is chosen yet, so an owner kept after
			// cancelling a location stays selected.
			if (Owner == null && _currentSessionService.RememberLastOwnerAndLocation)
			{
				Owner = _currentSessionService.GetCachedOwner();
			}

			await App.BackgroundProcessingService.Navigate<FieldDetails>(this, "Owner", "Select an Owner for these assets:", true, false, LoadOwnersCommand, new Field { DependentRecords = Owners }, false, false, OwnerSelectedCommand, OwnerCancelCommand, OwnerCancelCommand);
		}
		
		private async Task OpenTemplateSelection()
		{
			// Passes Templates as it stands. The IsForm and IsWorkflow setters load it first,
			// while OnGoBack reuses the list already loaded.
			await App.BackgroundProcessingService.Navigate<FieldDetails>(this, "Template", "Template", true, false, LoadTemplatesCommand, new Field { DependentRecords = Templates }, false, false, TemplateConfirmCommand, TemplateCancelCommand, TemplateCancelCommand);
		}
	}
}
