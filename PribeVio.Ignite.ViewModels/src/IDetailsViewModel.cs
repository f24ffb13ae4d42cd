namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// View model of a page that shows and edits one entity of type T.
    /// </summary>
    public interface IDetailsViewModel<T>
    {
    }
}
