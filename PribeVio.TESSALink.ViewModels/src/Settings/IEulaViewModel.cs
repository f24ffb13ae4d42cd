namespace PribeVio.TESSALink.ViewModels.Settings
{
    /// <summary>
    /// Licence agreement page shown during sign-in; resolved as EulaViewModel.
    /// </summary>
    public interface IEulaViewModel
    {
    }
}
