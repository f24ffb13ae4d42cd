/*
 * Reads, by reflection, the EnumMember text of an AssetStatusType value, or null without one;
 * AssetStatus.ResolvedStatus falls back to it.
 */
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Assets
{
    public static class AssetStatusTypeExtensions
    {
        public static string GetEnumMemberAttrValue(this AssetStatusType assetStatusType)
        {
            // Only the first EnumMemberAttribute on the field of that name is used.
            var attr = typeof(AssetStatusType).GetMember(assetStatusType.ToString())[0].GetCustomAttributes(false).OfType<EnumMemberAttribute>().FirstOrDefault();

            if (attr != null)
            {
                return attr.Value;
            }

            return null;
        }
    }
}
