/*
 * Lets the user choose one of the tenant's unassigned asset lists and shows its assets newest
 * first with image bytes attached. Load fills AssetLists only while CurrentAction is Load. The
 * search command then resolves SelectedAssetList to asset ids, fetches those assets and their
 * images, and sets Data. Adding an asset elsewhere is delegated: the command only raises
 * AddAssetToMyList.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.AssetLists
{
    public class AssetListsViewModel : ListViewModel<Asset>, IAssetListsViewModel
    {
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly ILoadingService _loadingService;
        private ObservableCollection<IdNameValueObject> _assetLists;
        private AssetListsActions _currentAction;
        private IdNameValueObject _selectedAssetList;

        public AssetListsViewModel(ICurrentUser currentUser, ICurrentSessionService currentSessionService, IDomainServiceProxy domainServiceProxy, IExceptionHandlerService exceptionHandlerService, ILoadingService loadingService) : base(currentUser)
        {
            // Each service is checked here, so the methods below skip null checks; a null argument
            // throws TESSALinkException built from the parameter name.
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
        /// A no-op handler attached at declaration lets the event be raised with no null check when
        /// nobody subscribes.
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
        /// Gates Load: only the Load value triggers a fetch, and success sets it to None, so
        /// repeated Load calls do nothing until it is set to Load again.
        /// </summary>
        public AssetListsActions CurrentAction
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
        /// Being async void, callers cannot await it or see its exceptions, so all failures are
        /// caught here.
        /// </summary>
        public override async void Load()
        {
            if (this.CurrentAction == AssetListsActions.Load)
            {
                try
                {
                    await this._loadingService.ShowLoadingPopup();

                    var results = await this._domainServiceProxy.GetServiceProxy<PribeVio.TESSALink.Domain.IAssetListDomainService>(this._currentSessionService.GetUseConnectedServices()).GetAll(CurrentUser.TenantId);

                    // Limit only Global asset lists
                    results = results.Where(x => (x.AssignedTo == null)).ToArray();

                    // E.g. if GetAll returns three lists and one has AssignedTo set, AssetLists
                    // gets two id/name pairs, each Id read through the DomainEntity cast.
                    this.AssetLists = new ObservableCollection<IdNameValueObject>(results.Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.Name)));

                    this.CurrentAction = AssetListsActions.None;

                    await this._loadingService.HideLoadingPopup();
                }
                catch (Exception e)
                {
                    // On failure the popup is hidden before the handler runs, and CurrentAction is
                    // left at Load, so a later Load call fetches again.
                    await this._loadingService.HideLoadingPopup();
                    await this._exceptionHandlerService.HandleError(e);
                }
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
        /// Two calls: GetById for the list's asset ids, then GetByIds for the assets. No selection,
        /// no ids or no results set Data to null; if a call throws, Data keeps its previous
        /// contents.
        /// </summary>
        protected override async void OnSearch()
        {
            try
            {
                if (this.SelectedAssetList != null)
                {
                    var item = await this._domainServiceProxy.GetServiceProxy<PribeVio.TESSALink.Domain.IAssetListDomainService>(this._currentSessionService.GetUseConnectedServices()).GetById(CurrentUser.TenantId, this.SelectedAssetList.Id);

                    if ((item != null) && (item.AssetIds != null) && item.AssetIds.Any())
                    {
                        var results = await this._domainServiceProxy.GetServiceProxy<PribeVio.TESSALink.Domain.IAssetDomainService>(this._currentSessionService.GetUseConnectedServices()).GetByIds(this.CurrentUser.TenantId, item.AssetIds, true, false, false);

                        if ((results != null) && results.Any())
                        {
                            // Images are loaded before assignment, so Data receives assets whose
                            // ImageBytes are already filled.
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
                else
                {
                    this.Data = null;
                }
            }
            catch (Exception e)
            {
                await this._exceptionHandlerService.HandleError(e);
            }
        }

        /// <summary>
        /// Awaits each image lookup in turn; an asset without Image or InternalName, or whose
        /// lookup returns null, keeps its ImageBytes unchanged.
        /// </summary>
        private async Task<ObservableCollection<Asset>> LoadAssetImages(IAsset[] assets)
        {
            // Newest first: creation times 3, 1, 2 become 3, 2, 1. Cast throws for any element
            // that is not an Asset, and yields the same objects on each pass, so ImageBytes set in
            // the loop appear in the returned collection.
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
            // Data is emptied too, so assets of a list that is no longer chosen are not left in
            // view.
            this.SelectedAssetList = null;

            this.Data = null;
        }


        #region IAssetListsViewModel Members

        RelayCommand IAssetListsViewModel.SearchCommand => this.SearchCommand;

        #endregion
    }
}
