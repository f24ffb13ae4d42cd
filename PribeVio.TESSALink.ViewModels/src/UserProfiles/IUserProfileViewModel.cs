namespace PribeVio.TESSALink.ViewModels.UserProfiles
{
    /// <summary>
    /// Profile list shown at start of the classic layout (online, offline and saved-profile sign-in); resolved as UserProfileViewModel.
    /// </summary>
    public interface IUserProfileViewModel
    {
    }
}
