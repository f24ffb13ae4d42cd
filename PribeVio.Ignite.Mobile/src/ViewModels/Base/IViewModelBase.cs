namespace PribeVio.Ignite.Mobile.ViewModels.Base
{
    /// <summary>
    /// Marks the view models that mobile pages bind to.
    /// </summary>
    public interface IViewModelBase
    {
    }
}
