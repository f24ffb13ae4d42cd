namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    /// <summary>
    /// Label generator popup of an asset; resolved as GenerateLabelViewModel.
    /// </summary>
    public interface IGenerateLabelViewModel
    {
    }
}
