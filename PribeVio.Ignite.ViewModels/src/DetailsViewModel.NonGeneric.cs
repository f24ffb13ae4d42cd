namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// Common base of every details page, whatever its entity type; lets a caller recognise a
    /// details page without knowing T (e.g. to ask before leaving one with unsaved changes).
    /// </summary>
    public abstract class DetailsViewModel : ViewModel
    {
        protected DetailsViewModel(ICurrentUser currentUser) : base(currentUser)
        {
        }
    }
}
