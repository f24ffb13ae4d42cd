/*
 * Minimal contract: Load plus a DataLoaded event with no payload.
 */
using System;

namespace PribeVio.TESSALink.ViewModels.Assets
{
    public interface IAssetTemplateListViewModel
    {
        event Action DataLoaded;
        
        void Load();
    }
}
