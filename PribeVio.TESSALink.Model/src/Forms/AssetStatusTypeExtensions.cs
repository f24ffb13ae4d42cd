/*
 * Extension methods that turn a FormStatus into text. One reads the string attached to the enum
 * member through its EnumMemberAttribute by reflection; the other maps each status to a fixed
 * string and has no attribute lookup.
 */
using Newtonsoft.Json;
using System.Linq;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Forms
{
    public static class AssetStatusTypeExtensions
    {
        public static string GetEnumMemberAttrValue(this FormStatus formStatus)
        {
            // Finds the enum member by its name and returns the Value of its first
            // EnumMemberAttribute, or null when the member carries none.
            var enumMemberAttr = typeof(FormStatus)
                .GetMember(formStatus.ToString())[0]
                .GetCustomAttributes(false)
                .OfType<EnumMemberAttribute>()
                .FirstOrDefault();

            if (enumMemberAttr != null)
            {
                return enumMemberAttr.Value;
            }

            return null;
        }

        public static string GetMobileValue(this FormStatus formStatus)
        {
            switch (formStatus)
            {
                case FormStatus.InProgress:
                    return "Started"; // Compatibility, do not change
                case FormStatus.Completed:
                    return "Complete"; // Compatibility, do not change
                case FormStatus.Pass:
                case FormStatus.Fail:
                case FormStatus.Blackout:
                    return formStatus.ToString();
                // Statuses not listed above yield an empty string rather than null.
                default:
                    return string.Empty;
            }
        }
    }
}
