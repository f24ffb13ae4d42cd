/*
 * Reports whether a property carries ReferencedDomainEntityAttribute and, if it does, passes back
 * the type that the attribute names through the out parameter. Otherwise the out value is null and
 * the result is false.
 */
using PribeVio.Ignite.Attributes;
using System;
using System.Reflection;

namespace PribeVio.Ignite.Extensions
{
    public static class PropertyInfoExtensions
    {
        public static bool TryGetReferencedDomainEntityType(this PropertyInfo propertyInfo, out Type? referencedType)
        {
            var attribute = propertyInfo.GetCustomAttribute<ReferencedDomainEntityAttribute>();
            if (attribute != null)
            {
                referencedType = attribute.ReferencedType;
                return true;
            }

            referencedType = null;
            return false;
        }
    }
}
