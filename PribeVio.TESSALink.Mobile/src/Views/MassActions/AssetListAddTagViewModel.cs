/*
 * Drives the mass action that adds one tag to a set of assets. Load must run first: it takes the
 * asset ids, builds the prompt and fills Tags from the tag service. The page binds SelectedTag to
 * one of those entries. ConfirmCommand then sends a single property edit carrying one tag
 * association for all ids, through the background processing service's Run. CancelCommand only
 * asks that service to go back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;

using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views.MassActions {
    /// <summary>
    /// Adds one tag to every chosen asset at once.
    /// </summary>
    public class AssetListAddTagViewModel : DomainObject, IViewModel {

        private readonly IAssetDomainService _assetDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;

        public AssetListAddTagViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy) {
            _backgroundProcessingService = backgroundProcessingService;
            _currentUser = currentUser;
            ConfirmCommand = new AsyncCommand(OnConfirm);
            CancelCommand = new AsyncCommand(OnCancel);
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices(), null);
            _tagDomainService = domainServiceProxy.GetServiceProxy<ITagDomainService>(currentSessionService.GetUseConnectedServices());
        }

        public string[] AssetIds { get; set; }

        public IAsyncCommand CancelCommand { get; set; }

        public IAsyncCommand ConfirmCommand { get; set; }

        public bool IsValid { get; set; } = false;

        string _message;

        public string Message {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        async Task OnCancel() {
            await _backgroundProcessingService.GoBack();
        }

        private readonly ITagDomainService _tagDomainService;

        ObservableCollection<IdNameValueObject> _tags = new ObservableCollection<IdNameValueObject>();

        public ObservableCollection<IdNameValueObject> Tags {
            get => _tags;
            set => SetProperty(ref _tags, value);
        }

        IdNameValueObject _selectedTag;

        public IdNameValueObject SelectedTag {
            get => _selectedTag;
            set => SetProperty(ref _selectedTag, value);
        }

        /// <summary>
        /// The asset ids arrive as the params array itself (a string array); the tags offered are
        /// all tags the tenant can use.
        /// </summary>
        public async Task Load(params object[] values) {
            // A call such as Load(ids) with a string[] passes that array itself as values, through
            // array covariance, so this cast succeeds. Loose object arguments build a plain
            // object[], and then the cast throws InvalidCastException.
            AssetIds = (string[])values;
            // For three ids the prompt reads the translated AddTagTo text, then 3, then the
            // translated Asset text followed by (s).
            Message = $"{App.TranslationService.Translate("AddTagTo")} {AssetIds.Length} {App.TranslationService.Translate("Asset")}(s)";
            var tags = await _tagDomainService.GetAll(true);
            // A null result becomes an empty list, and each tag is reduced to its id and name for
            // the picker.
            Tags = new ObservableCollection<IdNameValueObject>((tags ?? Enumerable.Empty<PribeVio.TESSALink.Model.Tags.ITag>()).Select(x => IdNameValueObject.CreateNew(x.Id, x.Name)));
        }

        async Task OnConfirm() {
            // Without a picked tag, the user is warned and nothing is sent.
            if (SelectedTag == null) {
                await App.AlertService.ShowMessage("Warning", "Please select a tag.");
                return;
            }
            // With null or empty ids nothing is sent and the page stays open.
            if (AssetIds != null && AssetIds.Any()) {
                // One association, stamped with the current tenant, is shared by the single edit
                // that covers all assets.
                var tag = new PribeVio.TESSALink.Model.Tags.TagAssociation { TagId = SelectedTag.Id, TenantId = _currentUser.TenantId };
                await _backgroundProcessingService.Run(async () => {
                    await _assetDomainService.EditProperties(_currentUser.TenantId, new BasicAssetProperties() { TagIdsToAdd = new[] { tag } }, AssetIds, false);
                }, true);
            }
        }
    }
}
