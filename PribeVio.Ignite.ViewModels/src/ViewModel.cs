using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PribeVio.Ignite.ViewModels
{
    /// <summary>
    /// Base of every view model: property change notification, a dirty flag (set by every change
    /// made through SetProperty, cleared with SetIsDirty(false)) and permission checks against the
    /// scopes of the signed-in user.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        private bool _isDirty;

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

        /// <summary>
        /// The validation messages of one property ([Required] and the other data annotations on
        /// it, checked against its current value), as a List&lt;string&gt;; empty when it is valid or
        /// carries no annotation.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            var errors = new List<string>();
            var property = string.IsNullOrEmpty(propertyName) ? null : GetType().GetProperty(propertyName);

            if (property == null || !property.CanRead || property.GetIndexParameters().Length > 0 || !property.GetCustomAttributes<ValidationAttribute>(true).Any())
            {
                return errors;
            }

            var results = new List<ValidationResult>();
            Validator.TryValidateProperty(property.GetValue(this), new ValidationContext(this) { MemberName = propertyName }, results);
            errors.AddRange(results.Select(x => x.ErrorMessage));

            return errors;
        }

        /// <summary>
        /// True once a property has changed since the view model was created or last marked clean.
        /// </summary>
        public bool GetIsDirty()
        {
            return _isDirty;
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

        public void SetIsDirty(bool isDirty)
        {
            _isDirty = isDirty;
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
            _isDirty = true;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
