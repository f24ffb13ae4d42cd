using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// Base of every view model: property change notification and permission checks against the
    /// scopes of the signed-in user.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        protected ViewModel(ICurrentUser currentUser)
        {
            CurrentUser = currentUser;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ICurrentUser CurrentUser { get; protected set; }

        /// <summary>
        /// True when the signed-in user holds the given scope; false when nobody is signed in.
        /// </summary>
        public bool HasPermission(string permission)
        {
            return CurrentUser != null && CurrentUser.HasScope(permission);
        }

        public virtual void Load()
        {
        }

        /// <summary>
        /// Brings the view model up to date again; by default it loads afresh.
        /// </summary>
        public virtual void Refresh()
        {
            Load();
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged, only when the value differs from the stored one.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
