using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace PribeVio.Ignite
{
    /// <summary>
    /// Raises PropertyChanged for each changed value and tracks whether the object was edited.
    /// OriginalValue is a copy of the object as it was when it was last marked clean (or, if it
    /// never was, just before its first change), so editors can restore or compare values.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        private bool _isDirty;
        private object _originalValue;

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore]
        public bool IsDirty
        {
            get => _isDirty;
            set => SetIsDirty(value);
        }

        /// <summary>
        /// A clean object that has no copy yet (one just read from storage) takes it on first
        /// read, since its values are still the stored ones.
        /// </summary>
        [JsonIgnore]
        public object OriginalValue
        {
            get
            {
                if (_originalValue == null && !_isDirty)
                {
                    _originalValue = CreateSnapshot();
                }

                return _originalValue;
            }
        }

        /// <summary>
        /// An object counts as edited when its own values changed or when one of the objects it
        /// holds (a form's sections and fields, say) was edited.
        /// </summary>
        public bool GetIsDirty()
        {
            return IsDirtyWithin(new HashSet<BindableObject>(System.Collections.Generic.ReferenceEqualityComparer.Instance));
        }

        private bool IsDirtyWithin(HashSet<BindableObject> visited)
        {
            return visited.Add(this) && (_isDirty || Children().Any(child => child.IsDirtyWithin(visited)));
        }

        /// <summary>
        /// Marking the object clean takes a new snapshot of its current values; marking it dirty
        /// keeps the snapshot of the last clean state.
        /// </summary>
        public void SetIsDirty(bool isDirty)
        {
            if (!isDirty)
            {
                _originalValue = CreateSnapshot();
            }
            else if (_originalValue == null)
            {
                _originalValue = CreateSnapshot();
            }

            _isDirty = isDirty;

            if (!isDirty)
            {
                foreach (var child in Children().Where(child => child.GetIsDirty()))
                {
                    child.SetIsDirty(false);
                }
            }
        }

        /// <summary>
        /// An object read from storage starts clean, with its stored values as OriginalValue.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMarkClean(StreamingContext context)
        {
            // The copy of the stored values is taken only when first needed (first change or
            // first read of OriginalValue), so loading many objects costs no extra copies.
            _originalValue = null;
            _isDirty = false;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns the value and raises PropertyChanged only when it differs from the field. The
        /// first change after the object was marked clean keeps the earlier values as
        /// OriginalValue and marks the object dirty.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            if (!_isDirty && _originalValue == null)
            {
                _originalValue = CreateSnapshot();
            }

            field = value;
            _isDirty = true;

            OnPropertyChanged(propertyName);

            return true;
        }

        /// <summary>
        /// The bindable objects held in this object's public data properties, directly or in a collection.
        /// A [JsonIgnore] property is derived or looked up, not held data (a getter may build a new object on each read).
        /// </summary>
        private IEnumerable<BindableObject> Children()
        {
            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(JsonIgnoreAttribute), true)
                    || !(typeof(BindableObject).IsAssignableFrom(property.PropertyType) || typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
                    || property.PropertyType == typeof(string))
                {
                    continue;
                }

                var value = property.GetValue(this);

                if (value is BindableObject child && !ReferenceEquals(child, this))
                {
                    yield return child;
                }
                else if (value is IEnumerable items)
                {
                    foreach (var item in items.OfType<BindableObject>())
                    {
                        yield return item;
                    }
                }
            }
        }

        private object CreateSnapshot()
        {
            var snapshot = (BindableObject)MemberwiseClone();
            snapshot.PropertyChanged = null;
            snapshot._originalValue = null;
            return snapshot;
        }
    }
}
