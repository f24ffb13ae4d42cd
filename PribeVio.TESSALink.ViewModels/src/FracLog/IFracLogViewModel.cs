/*
 * AddAssetToMyList here carries an array of projections, unlike the single-item events on the list
 * contracts.
 */
using System;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.ViewModels.FracLog
{
    public interface IFracLogViewModel
    {
        event Action<IAssetProjection[]> AddAssetToMyList;

        void Load();
    }
}
