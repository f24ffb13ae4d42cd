/*
 * Shows the tenant's asset lists that have an assignee, lets the user pick one, and displays its
 * assets newest first with image bytes attached. Load fetches only while CurrentAction is Load,
 * fills AssetLists and resets the action to None. The search command turns SelectedAssetList into
 * asset ids, loads those assets and then their images, and sets Data. Adding an asset to the
 * user's own list is left to subscribers of AddAssetToMyList.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.AssetLists
{
    public class MyAssetListsViewModel : ListViewModel<Asset>, IMyAssetListsViewModel
    {
        private readonly PribeVio.TESSALink.ViewModels.Services.ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly PribeVio.TESSALink.ViewModels.Services.IExceptionHandlerService _exceptionHandlerService;
        private readonly PribeVio.TESSALink.ViewModels.Services.ILoadingService _loadingService;
        private ObservableCollection<IdNameValueObject> _assetLists;
        private MyAssetListsActions _currentAction;
        private IdNameValueObject _selectedAssetList;

        public MyAssetListsViewModel(ICurrentUser currentUser, PribeVio.TESSALink.ViewModels.Services.ILoadingService loadingService, PribeVio.TESSALink.ViewModels.Services.ICurrentSessionService currentSessionService, IDomainServiceProxy domainServiceProxy, PribeVio.TESSALink.ViewModels.Services.IExceptionHandlerService exceptionHandlerService) : base(currentUser)
        {
            // A null service stops construction with TESSALinkException named after the parameter,
            // so later methods use the fields unchecked.
            this._currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            this._domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            this._exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            this._loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));

            this.SearchCommand = new RelayCommand(this.OnSearch);

            this.ClearSelectedAssetListCommand = new RelayCommand(this.OnClearSelectedAssetList);
            this.AddAssetToMyListCommand = new RelayCommand<IAsset>(this.OnAddAssetToMyList);

            this.SelectedAssetList = null;
        }

        /// <summary>
        /// The empty lambda keeps the event non-null, so OnAddAssetToMyList can raise it without
        /// checking for subscribers.
        /// </summary>
        public event Action<IAsset> AddAssetToMyList = _ => { };
        public RelayCommand<IAsset> AddAssetToMyListCommand { get; protected set; }

        public ObservableCollection<IdNameValueObject> AssetLists
        {
            get { return this._assetLists; }
            set { this.SetProperty(ref this._assetLists, value); }
        }

        public RelayCommand ClearSelectedAssetListCommand { get; protected set; }

        /// <summary>
        /// Only the Load value lets Load fetch; a successful fetch switches it to None, so later
        /// Load calls are ignored until it is set back to Load.
        /// </summary>
        public MyAssetListsActions CurrentAction
        {
            get { return this._currentAction; }
            set { this.SetProperty(ref this._currentAction, value); }
        }

        [Required]
        [Display(Name = "Asset Lists")]
        public IdNameValueObject SelectedAssetList
        {
            get { return this._selectedAssetList; }
            set { this.SetProperty(ref this._selectedAssetList, value); }
        }

        /// <summary>
        /// A failed fetch is passed to the exception handler and the loading popup is hidden.
        /// </summary>
        public override async void Load()
        {
            // For any other action the method returns without showing the popup. Being async void,
            // it cannot report errors to its caller, hence the catch.
            if (this.CurrentAction == MyAssetListsActions.Load)
            {
                await this._loadingService.ShowLoadingPopup();

                try
                {
                    var results = await this._domainServiceProxy.GetServiceProxy<PribeVio.TESSALink.Domain.IAssetListDomainService>(this._currentSessionService.GetUseConnectedServices()).GetAll(CurrentUser.TenantId);

                    // Limit only assigned asset lists
                    results = results.Where(x => (x.AssignedTo != null)).ToArray();

                    // With the filter above, three lists of which two have AssignedTo set yield
                    // two id/name entries; the Id comes through the DomainEntity cast.
                    this.AssetLists = new ObservableCollection<IdNameValueObject>(results.Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.Name)));

                    // Reached only on success; after a failure the action stays Load and the next
                    // Load call fetches again.
                    this.CurrentAction = MyAssetListsActions.None;
                }
                catch (Exception e)
                {
                    await this._exceptionHandlerService.HandleError(e);
                }

                // Runs after HandleError has completed, so the popup stays shown while the error
                // is being handled.
                await this._loadingService.HideLoadingPopup();

            }
        }

        protected override void OnClear()
        {
           
        }

        protected override void OnDelete(Asset entity)
        {

        }

        protected override void OnRefresh()
        {

        }

        /// <summary>
        /// Looks up the chosen list with GetById, then its assets with GetByIds. Data becomes null
        /// when nothing is selected, the list has no ids, no assets come back, or a call throws.
        /// </summary>
        protected override async void OnSearch()
        {
            if (this.SelectedAssetList != null)
            {
                try
                {
                    var item = await this._domainServiceProxy.GetServiceProxy<PribeVio.TESSALink.Domain.IAssetListDomainService>(this._currentSessionService.GetUseConnectedServices()).GetById(CurrentUser.TenantId, this.SelectedAssetList.Id);

                    if ((item != null) && (item.AssetIds != null) && item.AssetIds.Any())
                    {
                        var results = await this._domainServiceProxy.GetServiceProxy<PribeVio.TESSALink.Domain.IAssetDomainService>(this._currentSessionService.GetUseConnectedServices()).GetByIds(this.CurrentUser.TenantId, item.AssetIds, true, false, false);

                        if ((results != null) && results.Any())
                        {
                            this.Data = await this.LoadAssetImages(results);
                        }
                        else
                        {
                            this.Data = null;
                        }
                    }
                    else
                    {
                        this.Data = null;
                    }
                }
                catch (Exception e)
                {
                    await this._exceptionHandlerService.HandleError(e);

                    // Clearing after the handler returns leaves no assets of an earlier search in
                    // view after a failure.
                    this.Data = null;
                }
            }
            else
            {
                this.Data = null;
            }
        }

        /// <summary>
        /// Looks up each image by internal name one at a time; assets with no Image, an empty
        /// InternalName, or no file found keep their ImageBytes.
        /// </summary>
        private async Task<ObservableCollection<Asset>> LoadAssetImages(IAsset[] assets)
        {
            // E.g. creation times 3, 1, 2 are ordered 3, 2, 1. Cast throws for a non-Asset element
            // and hands back the same objects each time it is enumerated, so changes made in the
            // loop show in the collection returned below.
            var assetList = assets.OrderByDescending(x => x.CreationDate).ToArray().Cast<Asset>();

            foreach (var asset in assetList)
            {
                if (asset.Image != null && !String.IsNullOrEmpty(asset.Image.InternalName))
                {

                    var f = await this._domainServiceProxy.GetServiceProxy<PribeVio.Ignite.Domain.Files.IFileDomainService>(_currentSessionService.GetUseConnectedServices()).GetFileByName(asset.TenantId, asset.Image.InternalName);

                    if (f != null)
                    {
                        asset.ImageBytes = f.Contents;
                    }

                }
            }
            return new ObservableCollection<Asset>(assetList);
        }

        private void OnAddAssetToMyList(IAsset asset)
        {
            this.AddAssetToMyList(asset);
        }

        private void OnClearSelectedAssetList()
        {
            // Data is emptied with the selection, so the list's assets do not stay visible once no
            // list is chosen.
            this.SelectedAssetList = null;

            this.Data = null;
        }

        #region IMyAssetListsViewModel Members

        RelayCommand IMyAssetListsViewModel.SearchCommand => this.SearchCommand;

        #endregion
    }
}
