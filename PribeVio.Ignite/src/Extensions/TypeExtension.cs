/*
 * Treats a type as anonymous only when it carries CompilerGeneratedAttribute and its full name
 * contains "AnonymousType". Both tests must hold.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PribeVio.Ignite.Extensions
{
    public static class TypeExtension
    {
        public static bool IsAnonymousType(this Type type)
        {
            bool hasCompilerGeneratedAttribute = type.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Count() > 0;
            bool nameContainsAnonymousType = type.FullName.Contains("AnonymousType");
            bool isAnonymousType = hasCompilerGeneratedAttribute && nameContainsAnonymousType;

            return isAnonymousType;
        }

    }
}
