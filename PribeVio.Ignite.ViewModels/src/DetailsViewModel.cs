using System;
using System.ComponentModel;
using System.Linq;

namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// Base of a page that shows and edits one entity: the entity, its id, the new/editing state,
    /// the save, cancel and delete commands, and the permissions that allow editing and deleting.
    /// </summary>
    public abstract class DetailsViewModel<T> : DetailsViewModel, IDetailsViewModel<T>, IDataProperties<T>
    {
        T _data;
        string[] _deletePermissions = new string[0];
        string[] _editPermissions = new string[0];
        string _id;
        bool _isEditing;
        bool _isNew;
        bool? _showEdit;
        bool _showSave;

        protected DetailsViewModel(ICurrentUser currentUser) : base(currentUser)
        {
            SaveCommand = new RelayCommand(OnSave);
            CancelCommand = new RelayCommand(OnCancel);
            DeleteCommand = new RelayCommand(OnDelete, () => DeletePermissions.Any(HasPermission));
        }

        /// <summary>
        /// Raised when the page should return to the list it was opened from.
        /// </summary>
        public event Action BackToList;

        public RelayCommand CancelCommand { get; set; }

        public T Data
        {
            get => _data;
            set => SetProperty(ref _data, value);
        }

        public RelayCommand DeleteCommand { get; set; }

        public string[] DeletePermissions
        {
            get => _deletePermissions;
            set
            {
                SetProperty(ref _deletePermissions, value ?? new string[0]);
                DeleteCommand?.RaiseCanExecuteChanged();
            }
        }

        public string[] EditPermissions
        {
            get => _editPermissions;
            set
            {
                SetProperty(ref _editPermissions, value ?? new string[0]);
                OnPropertyChanged(nameof(ShowEdit));
            }
        }

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public bool IsEditing
        {
            get => _isEditing;
            set => SetProperty(ref _isEditing, value);
        }

        public bool IsNew
        {
            get => _isNew;
            set => SetProperty(ref _isNew, value);
        }

        public RelayCommand SaveCommand { get; set; }

        /// <summary>
        /// Whether the edit action is offered: by default, when the user holds one of the edit permissions.
        /// </summary>
        public bool ShowEdit
        {
            get => _showEdit ?? EditPermissions.Any(HasPermission);
            set
            {
                _showEdit = value;
                OnPropertyChanged();
            }
        }

        public bool ShowSave
        {
            get => _showSave;
            set => SetProperty(ref _showSave, value);
        }

        protected void OnBackToList()
        {
            BackToList?.Invoke();
        }

        protected virtual void OnCancel()
        {
        }

        protected virtual void OnDelete()
        {
        }

        protected virtual void OnSave()
        {
        }

        /// <summary>
        /// Handler for the entity's ErrorsChanged: the save command re-queries whether it may run.
        /// </summary>
        protected void RaiseCanExecuteChanged(object sender, DataErrorsChangedEventArgs e)
        {
            SaveCommand?.RaiseCanExecuteChanged();
        }
    }
}
