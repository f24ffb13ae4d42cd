/*
 * Selection dialog contract with settable title, label and button texts and a settable
 * SelectCommand. SelectedUser is a read-only IdNameValueObject, and Load and ClearSelectItemEvent
 * both return Tasks.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Controls.UserSelection
{
    public interface IUserSelectionViewModel
    {
        string CancelButtonText { get; set; }
        string LabelText { get; set; }
        string SelectButtonText { get; set; }
        RelayCommand SelectCommand { get; set; }
        IdNameValueObject SelectedUser { get; }
        string TitleText { get; set; }

        Task ClearSelectItemEvent();
        Task Load();
    }
}
