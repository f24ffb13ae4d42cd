/*
 * Each open event passes a Uri for an asset, a form or a location; the import and export flags are
 * settable.
 */
using System;

namespace PribeVio.TESSALink.ViewModels.Shared
{
    public interface IToolboxViewModel
    {
        event Action<Uri> OpenAsset;
        event Action<Uri> OpenForm;
        event Action<Uri> OpenLocation;

        bool ExportAllow { get; set; }
        bool ImportAllow { get; set; }
    }
}
