namespace PribeVio.TESSALink.ViewModels.Home
{
    /// <summary>
    /// Home screen of the classic layout; resolved as HomeViewModel.
    /// </summary>
    public interface IHomeViewModel
    {
    }
}
