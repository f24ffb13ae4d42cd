namespace PribeVio.TESSALink.ViewModels.About
{
    /// <summary>
    /// About screen; registered under this key and resolved as AboutViewModel.
    /// </summary>
    public interface IAboutViewModel
    {
    }
}
