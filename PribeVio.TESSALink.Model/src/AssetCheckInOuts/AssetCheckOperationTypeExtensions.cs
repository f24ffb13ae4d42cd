/*
 * Reads, by reflection, the EnumMember text attached to an AssetCheckOperationType value, or
 * returns null when the member carries none.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.AssetCheckInOuts
{
    public static class AssetCheckOperationTypeExtensions
    {
        public static string GetEnumMemberAttrValue(this AssetCheckOperationType assetCheckOperationType)
        {
            // The enum field is found by the value's name, so CheckOut yields "Check-Out".
            var attr = typeof(AssetCheckOperationType).GetMember(assetCheckOperationType.ToString())[0].GetCustomAttributes(false).OfType<EnumMemberAttribute>().FirstOrDefault();

            if (attr != null)
            {
                return attr.Value;
            }

            return null;
        }
    }
}
