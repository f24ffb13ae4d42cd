namespace PribeVio.TESSALink.ViewModels.Import
{
    /// <summary>
    /// Import screen; the app may register a view model without import behaviour under this key.
    /// </summary>
    public interface IImportViewModel
    {
    }
}
