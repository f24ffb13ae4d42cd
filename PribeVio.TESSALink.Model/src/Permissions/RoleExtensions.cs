using System.Linq;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Permissions
{
    /// <summary>
    /// Reads the EnumMember text of a Role value: the role's id at the sign-in service.
    /// </summary>
    public static class RoleExtensions
    {
        public static string GetEnumMemberAttrValue(this Role role)
        {
            var attr = typeof(Role).GetMember(role.ToString())[0].GetCustomAttributes(false).OfType<EnumMemberAttribute>().FirstOrDefault();

            if (attr != null)
            {
                return attr.Value;
            }

            // Members without an EnumMember attribute yield null instead of their name.
            return null;
        }
    }
}
