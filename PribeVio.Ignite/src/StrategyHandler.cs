/*
 * Builds, once in the constructor, one instance of every public concrete implementation of T found
 * in loaded assemblies whose full name begins with "PribeVio.Ignite". Lookups return the first
 * stored instance that matches a predicate. If none matches, they fall back to the first instance
 * flagged IsDefault. Only assemblies already loaded when the constructor runs are scanned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PribeVio.Ignite
{
    /// <inheritdoc/>
    public class StrategyHandler<T> : IStrategyHandler<T>
    where T : IStrategy
    {
        private readonly IList<T> _strategies = new List<T>();

        /// <summary>Creates a new instance of the <see cref="StrategyHandler{T}"/>.</summary>
        public StrategyHandler(IServiceProvider serviceProvider)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName.StartsWith("PribeVio.Ignite"));

            foreach (var assembly in assemblies)
            {
                // Only public concrete types that list T among their interfaces are taken.
                var implementingTypes = assembly.GetExportedTypes().Where(x => !x.GetTypeInfo().IsAbstract && !x.GetTypeInfo().IsInterface && x.GetTypeInfo().ImplementedInterfaces.Contains(typeof(T)));

                foreach (var type in implementingTypes.ToArray())
                {
                    // An empty type array asks for the public parameterless constructor. Types
                    // without one take the else branch.
                    var constructorInfo = type.GetConstructor(new Type[] { });
                    if (constructorInfo != null)
                    {
                        // Create a new instance of the type by invoking a default constructor
                        _strategies.Add((T)Activator.CreateInstance(type));
                    }
                    else
                    {
                        // Uses whichever public constructor reflection lists first, and throws if
                        // there is none. Each argument is whatever the service provider returns
                        // for that parameter type.
                        constructorInfo = type.GetConstructors().First();
                        var parameters = constructorInfo.GetParameters().Select(x => serviceProvider.GetService(x.ParameterType)).ToArray();
                        _strategies.Add((T)Activator.CreateInstance(type, parameters));
                    }
                }
            }
        }

        /// <inheritdoc/>
        public T GetDefaultStrategy()
        {
            // Returns default(T) when no strategy has IsDefault true.
            return _strategies.Where(x => x.IsDefault == true).FirstOrDefault();
        }

        /// <inheritdoc/>
        public T GetStrategy(Func<T, bool> predicate)
        {
            // Strategies are tested in discovery order, so the earliest match wins.
            var strategy = _strategies.Where(predicate).FirstOrDefault();

            if (strategy == null)
            {
                strategy = GetDefaultStrategy();
            }

            return strategy;
        }
    }
}
