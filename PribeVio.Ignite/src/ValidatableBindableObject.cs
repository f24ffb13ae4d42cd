using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PribeVio.Ignite
{
    /// <summary>
    /// A bindable object whose properties are checked against their data annotations
    /// ([Required], [StringLength], ...). Errors are worked out from the current values each time
    /// they are asked for, and ErrorsChanged is raised when a set value changes a property's
    /// errors.
    /// </summary>
    public abstract class ValidatableBindableObject : BindableObject, INotifyDataErrorInfo
    {
        private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> _validatedProperties = new ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>>();

        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Validates every annotated property with its current value.
        /// </summary>
        [JsonIgnore]
        public bool HasErrors
        {
            get
            {
                var hasErrors = false;

                foreach (var propertyName in GetValidatedProperties().Keys)
                {
                    if (ValidateProperty(propertyName).Count > 0)
                    {
                        hasErrors = true;
                    }
                }

                return hasErrors;
            }
        }

        /// <summary>
        /// Returns the messages for one property as a List&lt;string&gt; (empty when it is valid);
        /// a null or empty name returns the messages of every property.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return GetValidatedProperties().Keys.SelectMany(ValidateProperty).ToList();
            }

            return ValidateProperty(propertyName);
        }

        protected override bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!base.SetProperty(ref field, value, propertyName))
            {
                return false;
            }

            if (ErrorsChanged != null && propertyName != null)
            {
                ValidateProperty(propertyName);
            }

            return true;
        }

        /// <summary>
        /// Checks the property's current value against its annotations, stores the messages and
        /// raises ErrorsChanged when they differ from the stored ones.
        /// </summary>
        protected List<string> ValidateProperty(string propertyName)
        {
            var errors = new List<string>();

            if (propertyName != null && GetValidatedProperties().TryGetValue(propertyName, out var propertyInfo))
            {
                var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
                var context = new ValidationContext(this) { MemberName = propertyName };

                Validator.TryValidateProperty(propertyInfo.GetValue(this), context, results);

                errors.AddRange(results.Select(x => x.ErrorMessage));
            }

            bool changed;

            lock (_errors)
            {
                _errors.TryGetValue(propertyName ?? string.Empty, out var previous);
                changed = !(previous ?? new List<string>()).SequenceEqual(errors);

                if (errors.Count > 0)
                {
                    _errors[propertyName ?? string.Empty] = errors;
                }
                else
                {
                    _errors.Remove(propertyName ?? string.Empty);
                }
            }

            if (changed)
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }

            return errors;
        }

        private Dictionary<string, PropertyInfo> GetValidatedProperties()
        {
            return _validatedProperties.GetOrAdd(GetType(), type => type
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.CanRead && x.GetIndexParameters().Length == 0 && x.GetCustomAttributes<ValidationAttribute>(true).Any())
                .GroupBy(x => x.Name)
                .ToDictionary(x => x.Key, x => x.First()));
        }
    }
}
