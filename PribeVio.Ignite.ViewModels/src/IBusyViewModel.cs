namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// View model of the page shown while the app is busy.
    /// </summary>
    public interface IBusyViewModel
    {
    }
}
