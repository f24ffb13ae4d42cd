/*
 * Backs a screen that edits one asset schedule, picks a form or workflow template for it and
 * decides where the result goes. Load receives the schedule plus an optional second value whose
 * type selects the context: an asset form list, one of two form-details view models, or an array
 * of asset ids for a mass action. OnConfirm copies the chosen template into the schedule,
 * validates it, and then either saves through the asset service or marks the calling details view
 * model and navigates back. OnCancel marks those view models as declining a schedule before
 * navigating back. Template choices come from the form or workflow template service according to
 * IsFormTemplate.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views.Shared
{
	public class AddScheduleViewModel : DomainObject, IViewModel
	{
		private readonly IAssetDomainService _assetDomainService;
		private readonly IFormTemplateDomainService _formTemplateDomainService;
		private readonly IWorkflowTemplateDomainService _workflowTemplateDomainService;
		/// <summary>
		/// Starts as a form-template schedule; TemplateLabel and OnLoadTemplates look only at this
		/// flag, not at _isWorkflowTemplate.
		/// </summary>
		private bool _isFormTemplate = true;
		private bool _isWorkflowTemplate;
		private AssetSchedule _model;
		private IdNameValueObject _selectedTemplate;
		/// <summary>
		/// Stays as the edit title when Load's second value is an AssetFormListViewModel or is
		/// absent; the other contexts replace it.
		/// </summary>
		private string _title = "EDIT SCHEDULE";
		private ObservableCollection<IdNameValueObject> _templates;
		private ObservableCollection<IdNameValueObject> _validationErrors = new ObservableCollection<IdNameValueObject>();

		public AddScheduleViewModel(ICurrentSessionService currentSessionService, IDomainServiceProxy domainServiceProxy)
		{
			// All three proxies follow the same connected-services choice, read from the session
			// when the view model is constructed.
			_assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices());
			_formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(currentSessionService.GetUseConnectedServices());
			_workflowTemplateDomainService = domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>(currentSessionService.GetUseConnectedServices());

			ConfirmCommand = new AsyncCommand(OnConfirm);
			ClearCommand = new Command(OnClear);
			CancelCommand = new AsyncCommand(OnCancel);
			LoadTemplatesCommand = new AsyncCommand(OnLoadTemplates); ;
		}

		public AssetFormDetailsCompleteViewModel AssetFormDetailsCompleteViewModel { get; private set; }

		public AssetFormDetailsPassFailViewModel AssetFormDetailsPassFailViewModel { get; set; }

		public AssetFormListViewModel AssetFormListViewModel { get; set; }

		public string[] AssetIds { get; set; }

		public ICommand CancelCommand { get; set; }

		public ICommand ClearCommand { get; set; }

		public ICommand ConfirmCommand { get; set; }

		public bool IsFormTemplate
		{
			get => _isFormTemplate;
			set
			{
				SetProperty(ref _isFormTemplate, value);
				OnPropertyChanged(nameof(TemplateLabel));
				// Drops any selection of the previous kind, because it belongs to the template
				// list of the other kind.
				SelectedTemplate = null;
			}
		}

		/// <summary>
		/// True only for a non-empty id array; an empty array falls through to the single-schedule
		/// branches in OnConfirm.
		/// </summary>
		public bool IsMassAction => AssetIds != null && AssetIds.Any();

		public bool IsValid => true;

		public bool IsWorkflowTemplate
		{
			get => _isWorkflowTemplate;
			set
			{
				SetProperty(ref _isWorkflowTemplate, value);
				OnPropertyChanged(nameof(TemplateLabel));
				SelectedTemplate = null;
			}
		}

		public ICommand LoadTemplatesCommand { get; set; }

		public AssetSchedule Model
		{
			get => _model;
			set => SetProperty(ref _model, value);
		}

		public IdNameValueObject SelectedTemplate
		{
			get => _selectedTemplate;
			set => SetProperty(ref _selectedTemplate, value);
		}

		public string TemplateLabel
		{
			get
			{
				if (IsFormTemplate)
					return "Form:";
				return "Workflow";
			}
		}

		public ObservableCollection<IdNameValueObject> Templates
		{
			get => _templates;
			set => SetProperty(ref _templates, value);
		}

		/// <summary>
		/// Gets or sets the value of the Title
		/// </summary>
		public string Title
		{
			get => _title;
			set
			{
				SetProperty(ref _title, value);
				// AssetIds raises no change notification of its own, so Load setting Title right
				// after AssetIds is what tells bindings that IsMassAction changed.
				OnPropertyChanged(nameof(IsMassAction));
			}
		}

		public ObservableCollection<IdNameValueObject> ValidationErrors
		{
			get => _validationErrors;
			set => SetProperty(ref _validationErrors, value);
		}

		/// <summary>
		/// Expects the schedule as the first value; any other first value, or none, leaves the view
		/// model untouched. It contains no await, so every assignment happens before the returned
		/// task completes.
		/// </summary>
		public async Task Load(params object[] values)
		{
			if (values != null && values.Any())
			{
				if (values[0] is AssetSchedule schedule)
				{
					Model = schedule;
					if (Model.Template != null)
					{
						if (Model?.Template != null)
						{
							SelectedTemplate = Model.Template;
							// Any id not starting with this exact, case-sensitive prefix switches
							// the screen to workflow mode.
							if (!SelectedTemplate.Id.StartsWith("formTemplate::"))
							{
								// Each setter clears SelectedTemplate, so it is set again from the
								// model after these two lines.
								IsFormTemplate = false;
								IsWorkflowTemplate = true;
								SelectedTemplate = Model.Template;
							}
						}
					}
					// If there are more than one parameters passed...
					if (values.Length >= 2)
					{
						// If second parameter is the expected view model, load and activate it...
						if (values[1] is AssetFormListViewModel model)
						{
							AssetFormListViewModel = model;
						}
					}
					// If there are more than one parameters passed...
					if (values.Length >= 2)
					{
						// If second parameter is the expected view model, load and activate it...
						if (values[1] is AssetFormDetailsPassFailViewModel model)
						{
							AssetFormDetailsPassFailViewModel = model;
							Title = "ADD SCHEDULE";
						}
					}
					// If there are more than one parameters passed...
					if (values.Length >= 2)
					{
						// If second parameter is the expected view model, load and activate it...
						if (values[1] is AssetFormDetailsCompleteViewModel model)
						{
							AssetFormDetailsCompleteViewModel = model;
							Title = "ADD SCHEDULE";
						}
					}
					// If there are more than one parameters passed...
					if (values.Length >= 2)
					{
						if (values[1] is string[] assetIds)
						{
							AssetIds = assetIds;
							Title = "PERFORM MASS ACTION";
						}
					}
				}
			}
		}

		/// <summary>
		/// Tells whichever form-details view model opened this screen that no schedule is wanted:
		/// its form loses the schedule id, CreateSchedule is turned off, DoNotCreateSchedule is
		/// turned on, and HasAddedSchedule is set true as in OnConfirm.
		/// </summary>
		private async Task OnCancel()
		{
			if (AssetFormDetailsPassFailViewModel != null)
			{
				AssetFormDetailsPassFailViewModel.Model.ScheduleId = null;
				AssetFormDetailsPassFailViewModel.CreateSchedule = false;
				AssetFormDetailsPassFailViewModel.DoNotCreateSchedule = true;
				AssetFormDetailsPassFailViewModel.HasAddedSchedule = true;
			}

			if (AssetFormDetailsCompleteViewModel != null)
			{
				AssetFormDetailsCompleteViewModel.Model.ScheduleId = null;
				AssetFormDetailsCompleteViewModel.CreateSchedule = false;
				AssetFormDetailsCompleteViewModel.DoNotCreateSchedule = true;
				AssetFormDetailsCompleteViewModel.HasAddedSchedule = true;
			}
			// Resets the shared Model before leaving only when adding from a form details screen,
			// so an existing schedule being edited keeps its start date and intervals.
			if (AssetFormDetailsPassFailViewModel != null || AssetFormDetailsCompleteViewModel != null)
				OnClear();
			await App.BackgroundProcessingService.GoBack();
		}

		/// <summary>
		/// Requires Model to have been set by Load. Resets the start to the current UTC time and
		/// replaces both intervals with new Interval objects.
		/// </summary>
		private void OnClear()
		{
			Model.StartDate = DateTime.UtcNow;
			Model.Frequency = new Interval();
			Model.Warning = new Interval();
		}

		private async Task OnConfirm()
		{
			// Copied before Validate so the required-template check sees the current picker
			// choice; the copy stays in Model even when validation fails.
			Model.Template = SelectedTemplate;

			if (Validate())
			{
				// Branches are tried in this order, so a mass action wins over any view model;
				// when none applies, a valid confirm does nothing further.
				if (IsMassAction)
				{
					await App.BackgroundProcessingService.Run(async delegate
					{
						// A single BasicAssetProperties carrying only this schedule is applied to
						// every id in AssetIds in one call.
						await _assetDomainService.EditProperties(App.CurrentUser.TenantId, new BasicAssetProperties { Schedules = new[] { Model } }, AssetIds);
					}, true);
				}
				else if (AssetFormDetailsPassFailViewModel != null)
				{
					// These two branches save nothing themselves; they only mark the details view
					// model and return to it.
					AssetFormDetailsPassFailViewModel.HasAddedSchedule = true;
					// Navigates back to asset form details view...
					await App.BackgroundProcessingService.GoBack();
				}
				else if (AssetFormDetailsCompleteViewModel != null)
				{
					AssetFormDetailsCompleteViewModel.HasAddedSchedule = true;
					// Navigates back to asset form details view...
					await App.BackgroundProcessingService.GoBack();
				}
				else if (AssetFormListViewModel != null)
				{
					await App.BackgroundProcessingService.Run(async delegate
					{
						// Sends the list's whole asset, not the schedule alone. The schedules the
						// service returns replace the local ones, the asset is marked clean and
						// the list view reloads; no navigation back follows.
						var asset = await _assetDomainService.Update(AssetFormListViewModel.Model.TenantId, AssetFormListViewModel.Model.Id, AssetFormListViewModel.Model);
						AssetFormListViewModel.Model.SetSchedules(asset.Schedules);
						AssetFormListViewModel.Model.SetIsDirty(false);
						await AssetFormListViewModel.LoadView(true);
					}, true);
				}
			}
		}

		/// <summary>
		/// Replaces Templates with id and name pairs for the tenant, taken from the form or
		/// workflow template service as IsFormTemplate selects; each item's id is read through
		/// DomainEntity.
		/// </summary>
		private async Task OnLoadTemplates()
		{
			if (IsFormTemplate)
			{
				var values = (await _formTemplateDomainService.GetAll(App.CurrentUser.TenantId, false)).Select(n => IdNameValueObject.CreateNew((n as DomainEntity).Id, n.Name));
				Templates = new ObservableCollection<IdNameValueObject>(values);
			}
			else
			{
				var values = (await _workflowTemplateDomainService.GetAll(App.CurrentUser.TenantId, false)).Select(n => IdNameValueObject.CreateNew((n as DomainEntity).Id, n.Name));
				Templates = new ObservableCollection<IdNameValueObject>(values);
			}
		}

		private bool Validate()
		{
			// A fresh collection is built and assigned as a whole, so errors from the previous
			// attempt disappear and bindings see a single change.
			var validationErrorList = new ObservableCollection<IdNameValueObject>();
			if (Model.Template == null)
				validationErrorList.Add(IdNameValueObject.CreateNew("Template", "The Template field is required."));
			// Frequency needs both Type and Unit, while Warning is not checked. Example: a
			// template set and a Frequency with Type but no Unit gives one "Frequency" error, so
			// Validate returns false.
			if (Model.Frequency == null || !Model.Frequency.Type.HasValue || !Model.Frequency.Unit.HasValue)
				validationErrorList.Add(IdNameValueObject.CreateNew("Frequency", "The Frequency field is required."));
			ValidationErrors = validationErrorList;
			return !validationErrorList.Any();
		}
	}
}
