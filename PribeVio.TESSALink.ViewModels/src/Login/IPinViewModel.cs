namespace PribeVio.TESSALink.ViewModels.Login
{
    /// <summary>
    /// PIN entry page of the offline sign-in; resolved as PinViewModel.
    /// </summary>
    public interface IPinViewModel
    {
    }
}
