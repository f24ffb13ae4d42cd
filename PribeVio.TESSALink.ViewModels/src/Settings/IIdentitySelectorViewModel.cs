namespace PribeVio.TESSALink.ViewModels.Settings
{
    /// <summary>
    /// Tenant (identity) choice shown when a sign-in lists more than one identity; resolved as IdentitySelectorViewModel.
    /// </summary>
    public interface IIdentitySelectorViewModel
    {
    }
}
