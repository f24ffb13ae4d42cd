/*
 * Holds the command handlers and helpers of the asset detail screen: most handlers open a modal,
 * picker or another screen and write the result back into Data, the asset being edited, or into
 * SelectedLocation. Picking categories merges new tags into the existing ones, and picking a
 * status splits it into a built-in status plus an optional custom status id. The helpers fill in
 * attribute and manufacturer references and add missing ones to the shared lists on
 * MainContentsViewModel. The explicit interface members pass Data, Id and IsNew through to the
 * base class.
 */
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using PribeVio.TESSALink.Domain;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.ViewModels.MainContents;

namespace PribeVio.TESSALink.ViewModels.Assets.AssetDetails
{
    public partial class AssetDetailViewModel : DetailsViewModel<Asset>, IAssetDetailViewModel
    {
        #region Commands

        private async void OnSelectCategoryCommand()
        {
            FromModal = true;
            var result = await SelectCategory();
            
            // A null result leaves the asset's tags unchanged.
            if (result == null)
            {
                return;
            }
            else if (Data.Tags == null)
            {
                Data.Tags = result.Select(x => TenantIdNameValueObject.CreateNew(x.Id, x.Name, x.TenantId)).ToArray();
            }
            else
            {
                var tags = Data.Tags.ToList();

                foreach (var selectedTag in result)
                {
                    var tagAssociation = TenantIdNameValueObject.CreateNew(selectedTag.Id, selectedTag.Name, selectedTag.TenantId);

                    // Each pick is a new instance, so this skips an existing tag only if the value
                    // object compares by value; with tags A and B and picks B and C, the result
                    // would be A, B, C.
                    if (!tags.Contains(tagAssociation))
                    {
                        tags.Add(tagAssociation);
                    }
                }

                Data.Tags = tags.ToArray();
            }
        }

        private async void OnSelectLocationCommand()
        {
            // The location picker is called with the owner id, so without an owner it is not
            // opened.
            if (string.IsNullOrEmpty(Data?.OwnerId))
            {
                return;
            }

            var result = await SelectLocation(SelectedLocation?.Id, Data.OwnerId);

            if (result == null)
            {
                return;
            }

            // Only one parent level is used: parent "Hall" and location "Shelf 2" give "Hall /
            // Shelf 2".
            var fullName = result.ParentLocation == null ? result.Name : result.ParentLocation.Name + " / " + result.Name;

            SelectedLocation = IdNameValueObject.CreateNew(result.Id, fullName);
        }

        private void OnShowMenu()
        {
            FromModal = true;
            ShowMenu();
        }

        private void OnStatusChange()
        {
            // CustomStatusId is cleared first so that switching back to a built-in status drops
            // any earlier custom one.
            Data.CurrentStatus = SelectedStatus.BasedOn;
            Data.CustomStatusId = null;

            // An id that is not a defined AssetStatusType value marks a custom status;
            // CurrentStatus still takes the built-in status it is based on.
            if (!Enum.IsDefined(typeof(AssetStatusType), SelectedStatus.Id))
            {
                Data.CustomStatusId = SelectedStatus.Id;
            }
        }

        private async void OnTransfer()
        {
            CurrentAction = AssetDetailsActions.TransferringAsset;
            // The transfer modal works on a list; here it holds only this asset, and IsMassAction
            // is cleared for a single-asset transfer.
            _transferAssetViewModel.IsMassAction = false;
            _transferAssetViewModel.Data = new ObservableCollection<IAssetProjection>(new IAssetProjection[] { Data });

            await _navigationService.NavigateModalAsync("TransferAssetView", _transferAssetViewModel as TransferAssetViewModel, true);
        }

        private void OnViewChildAssetDetails(Asset childAsset)
        {
            ViewChildAsset(childAsset.Id);
        }

        private void OnViewParent()
        {
            if (Data != null && Data.Parent != null)
            {
                ViewParentAsset(Data.Parent.Id);
            }
        }

        private void OnWorkflowDetails(Form form)
        {
            if (form != null && !string.IsNullOrEmpty(form.WorkflowId))
            {
                NavigateToWorkflowDetails(form.WorkflowId);
            }
        }

        #endregion

        #region Helpers

        private async Task ResolveAttributesReferences(Asset asset)
        {
            if (asset == null || asset.Attributes == null)
            {
                return;
            }

            foreach (var assetAttribute in asset.Attributes)
            {
                if (assetAttribute.Attribute == null)
                {
                    // Only attributes without a loaded reference are resolved, first from the
                    // loaded Attributes list and then from the domain service.
                    var attribute = Attributes.FirstOrDefault(n => n.Id == assetAttribute.Id);

                    if (attribute == null)
                    {
                        attribute = (Model.Attributes.Attribute)await this._domainServiceProxy
                                                                           .GetServiceProxy<IAttributeDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(assetAttribute.Id);
                        // Adding the fetched attribute to the shared list lets later lookups find
                        // it without another service call.
                        MainContentsViewModel.Attributes.Add(attribute);
                    }

                    assetAttribute.Attribute = attribute;
                }
            }
        }

        private void ResolveOptOutDependencies()
        {
            // Adds a manufacturer or attribute that the asset carries but the shared lists lack,
            // so the lists include every value the asset shows.
            if (Data.Manufacturer != null && !Manufacturers.Any(n => n.Id == Data.ManufacturerId))
            {
                MainContentsViewModel.Manufacturers.Add(Data.Manufacturer);
            }

            if (Data.Attributes != null && Data.Attributes.Any())
            {
                foreach (var assetAttribute in Data.Attributes)
                {
                    if (assetAttribute.Attribute != null && !Attributes.Any(n => n.Id == assetAttribute.Id))
                    {
                        MainContentsViewModel.Attributes.Add((Model.Attributes.Attribute)assetAttribute.Attribute);
                    }
                }
            }
        }

        #endregion

        #region IAssetDetailViewModel

        /// <summary>
        /// These explicit members expose the base Data, Id and IsNew through IAssetDetailViewModel.
        /// </summary>
        Asset IAssetDetailViewModel.Data
        {
            get { return base.Data; }
        }

        string IAssetDetailViewModel.Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }
        
        bool IAssetDetailViewModel.IsNew => base.IsNew;

        #endregion
        
        /// <summary>
        /// Editing an inventory result and saving share one rule: both need save permission.
        /// </summary>
        private bool CanEditInventoryResult()
        {
            return HasSavePermissions;
        }

        private bool CanSave()
        {
            return HasSavePermissions;
        }

        private void GenerateAttachmentLabelCommand()
        {
            OpenGenerateLabel(Data.TenantId, new[] { Data.Id });
        }

        /// <summary>
        /// Matches against ResolvedStatus, not CurrentStatus or CustomStatusId, so custom and
        /// built-in statuses are compared by one id.
        /// </summary>
        private bool IsCurrentDataStatus(CustomStatus e)
        {
            return e.Id == Data.ResolvedStatus.Id;
        }
    }
}
