using System;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Assets.MyAssetList;

namespace PribeVio.TESSALink.ViewModels.Assets
{
    /// <summary>
    /// DataLoaded fires after Load finishes.
    /// </summary>
    public interface IAssetTemplateListViewModel
    {
        event Action DataLoaded;
        
        void Load();
    }
}
