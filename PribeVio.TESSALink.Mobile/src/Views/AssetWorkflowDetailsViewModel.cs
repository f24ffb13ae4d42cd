/*
 * Shows the forms of one asset workflow, newest completion first, each wrapped for selection. Load
 * takes the list item to show, and optionally the asset form list view model it came from, then
 * calls GetForms. The page calls GetForms again when it reappears with a refresh pending.
 * ViewDetailsCommand opens a form's details with the same list view model, and GoBackCommand
 * returns to the asset form list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Xamarin.Forms;

using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;

using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.Views.Shared;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class AssetWorkflowDetailsViewModel : DomainObject, Mobile.ViewModels.IViewModel
    {
        #region Fields

        private readonly IFormDomainService _formDomainService;

        private readonly IWorkflowDomainService _workflowDomainService;

        private AssetFormListViewModel _assetFormListViewModel;

        private IBackgroundProcessingService _backgroundProcessingService;

        private ObservableCollection<SelectableItem<AssetFormListItemViewModel>> _items;

        private AssetFormListItemViewModel _model;

        #endregion

        #region Constructors

        public AssetWorkflowDetailsViewModel(
            IBackgroundProcessingService backgroundProcessingService,
            ICurrentSessionService currentSessionService,
            IDomainServiceProxy domainServiceProxy)
        {
            _backgroundProcessingService = backgroundProcessingService;
            _formDomainService =
                domainServiceProxy.GetServiceProxy<IFormDomainService>(currentSessionService.GetUseConnectedServices());
            _workflowDomainService =
                domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(currentSessionService
                    .GetUseConnectedServices());

            GoBackCommand = new RelayCommandAsync(OnGoBack);
            ViewDetailsCommand = new Command<AssetFormListItemViewModel>(OnViewDetails);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting this also raises a change notification for Items, so bindings on Items read it
        /// again.
        /// </summary>
        public AssetFormListViewModel AssetFormListViewModel
        {
            get { return _assetFormListViewModel; }
            set
            {
                SetProperty(ref _assetFormListViewModel, value);
                OnPropertyChanged("Items");
            }
        }

        public ICommand GoBackCommand
        {
            get;
            set;
        }

        public bool IsValid
        {
            get;
            set;
        }

        public ObservableCollection<SelectableItem<AssetFormListItemViewModel>> Items
        {
            get { return _items; }
            set
            {
                SetProperty(ref _items, value);
            }
        }

        public AssetFormListItemViewModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                SetProperty(ref _model, value);
            }
        }

        public ICommand ViewDetailsCommand
        {
            get;
            set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Needs Model with a Workflow set, as Load does. The workflow is fetched again by tenant
        /// and id and replaces Model.Workflow. Forms are then searched by workflowId within Model's
        /// tenant, and each one becomes a SelectableItem built by CreateFromCompletedForm with the
        /// refreshed workflow.
        /// </summary>
        public async Task GetForms()
        {
            var model = Model;
            var workflowResult = await _workflowDomainService.GetById(Model.Workflow.TenantId, Model.Workflow.Id);
            model.Workflow = (Workflow)workflowResult;

            var formCriteria = SearchCriteria<Form>.CreateNew(new[]
            {
                SearchCriteriaItem<Form>.CreateNew("workflowId", SearchCriteriaOperation.Equal, Model.Workflow.Id)
            });
            var forms = await _formDomainService.Search(Model.TenantId, formCriteria, false);
            var selectableFormList = new System.Collections.Generic.List<SelectableItem<AssetFormListItemViewModel>>();
            foreach (var form in forms)
            {
                selectableFormList.Add(new SelectableItem<AssetFormListItemViewModel>(
                    AssetFormListItemViewModel.CreateFromCompletedForm(form as Form, Model.Workflow)));
            }

            // Sorts newest first on CompletedDate. A null date, or a null Form, compares lower
            // than any date under the default nullable comparer, so those items come last.
            var selectableForms = selectableFormList.OrderByDescending(n => ((FormProjection)n.Item.Form)?.CompletedDate);

            // Items is replaced with a new collection rather than updated in place.
            Items = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(selectableForms);
        }

        /// <summary>
        /// The first argument must be an AssetFormListItemViewModel; the direct cast throws
        /// InvalidCastException for any other non-null type. If the second argument is an
        /// AssetFormListViewModel, it is kept for detail navigation. With no arguments nothing
        /// loads.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Any())
            {
                Model = (AssetFormListItemViewModel)values[0];

                if (values.Length >= 2 && values[1] is AssetFormListViewModel)
                {
                    AssetFormListViewModel = (AssetFormListViewModel)values[1];
                }

                await GetForms();
            }
        }

        /// <summary>
        /// Goes back to the AssetFormListView page type through the static App service, not the
        /// injected service that detail navigation uses.
        /// </summary>
        private async Task OnGoBack()
        {
            await App.BackgroundProcessingService.GoBack<AssetFormListView>();
        }

        /// <summary>
        /// The details message carries the tapped item, the list view model and a true flag.
        /// </summary>
        private async void OnViewDetails(AssetFormListItemViewModel assetFormViewModel)
        {
            await _backgroundProcessingService.Navigate<AssetFormDetailsView>(
                new AssetFormDetailsViewMessage(assetFormViewModel, AssetFormListViewModel, true));
        }
        #endregion
    }
}
