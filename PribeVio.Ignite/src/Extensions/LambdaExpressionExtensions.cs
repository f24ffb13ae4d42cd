/*
 * Extracts the PropertyInfo that a lambda such as x => x.Name selects. It throws IgniteException
 * when the body is not a member access, or when that member is a field.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace PribeVio.Ignite.Extensions
{
    public static class LambdaExpressionExtensions
    {
        public static PropertyInfo GetPropertyInfo(this LambdaExpression lambdaExpression)
        {
            // A value-type property selected through a lambda that returns object, such as x =>
            // x.Count, arrives as a Convert node rather than a MemberExpression, so it is rejected
            // here.
            MemberExpression? memberExpression = lambdaExpression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new IgniteException(string.Format(
                    "Expression '{0}' refers to a method, not a property.", lambdaExpression));
            }

            PropertyInfo? propertyInfo = memberExpression.Member as PropertyInfo;
            if (propertyInfo == null)
            {
                throw new IgniteException(string.Format(
                    "Expression '{0}' refers to a field, not a property.", lambdaExpression));
            }

            return propertyInfo;
        }
    }
}
