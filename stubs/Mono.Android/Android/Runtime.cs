// Stands in for the Android.Runtime part of Mono.Android: the managed side of Android's uncaught-exception
// handling and the resource designer hook of the generated Resource classes.
using System;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e)
        {
            Exception = e;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>Raised for an exception that escapes a message on the main looper.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Returns true when a handler marked the exception handled.</summary>
        internal static bool RaiseThrowable(Exception e)
        {
            var handlers = UnhandledExceptionRaiser;
            if (handlers == null) return false;
            var args = new RaiseThrowableEventArgs(e);
            foreach (EventHandler<RaiseThrowableEventArgs> handler in handlers.GetInvocationList())
            {
                handler(null, args);
            }
            return args.Handled;
        }
    }

    /// <summary>Names the generated Resource class of an assembly; IsApplication marks the app's own.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        private static bool _updated;
        private static readonly object Gate = new object();

        /// <summary>
        /// Copies the app's resource ids into the libraries' Resource classes by calling the app designer's
        /// UpdateIdValues once, as Xamarin.Android does. Library ids stay as generated when no app designer has one.
        /// </summary>
        public static void UpdateIdValues()
        {
            lock (Gate)
            {
                if (_updated) return;
                _updated = true;
            }
            var designer = AppResources.DesignerType;
            var update = designer?.GetMethod("UpdateIdValues", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes);
            update?.Invoke(null, null);
        }
    }

    /// <summary>Finds the app's generated Resource class and its ids by name and back.</summary>
    internal static class AppResources
    {
        private static Type _designer;
        private static bool _searched;

        public static Type DesignerType
        {
            get
            {
                if (_searched) return _designer;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    ResourceDesignerAttribute attribute;
                    try
                    {
                        attribute = assembly.GetCustomAttributes<ResourceDesignerAttribute>().FirstOrDefault(a => a.IsApplication);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (attribute != null)
                    {
                        _designer = assembly.GetType(attribute.FullName);
                        break;
                    }
                }
                // Searched again later if the app assembly was not loaded yet.
                _searched = _designer != null;
                return _designer;
            }
        }

        /// <summary>The id of a resource of a type ("drawable", "layout", "id", ...); 0 when there is none.</summary>
        public static int GetIdentifier(string name, string defType)
        {
            var nested = Nested(defType);
            var field = nested?.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field?.FieldType == typeof(int) ? (int)field.GetValue(null) : 0;
        }

        /// <summary>The name of the resource with the given id within a type, or null.</summary>
        public static string GetName(int id, string defType)
        {
            var nested = Nested(defType);
            return nested?.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;
        }

        private static Type Nested(string defType)
        {
            if (string.IsNullOrEmpty(defType)) return null;
            return DesignerType?.GetNestedTypes().FirstOrDefault(t => string.Equals(t.Name, defType, StringComparison.OrdinalIgnoreCase));
        }
    }
}
