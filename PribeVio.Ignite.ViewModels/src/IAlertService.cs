using System.Threading.Tasks;

namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// Dialogs a view model shows to the user; the mobile app implements it with popups.
    /// </summary>
    public interface IAlertService
    {
        Task ShowError(string message);

        Task ShowMessage(string title, string message);

        Task<bool> ShowQuestion(string question, string rejectButtonText, string confirmButtonText);

        Task ShowSuccess(string message);

        Task<bool> ShowYesNoQuestion(string question);
    }
}
