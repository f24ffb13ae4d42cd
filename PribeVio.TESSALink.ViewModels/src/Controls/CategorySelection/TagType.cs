/*
 * Category serialises as the EnumMember value CategoryDetail and Tag as CategoryGroup, not as
 * their member names.
 */
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.ViewModels.Controls.CategorySelection
{
    public enum TagType
    {
        [EnumMember(Value = "CategoryDetail")]
        Category,

        [EnumMember(Value = "CategoryGroup")]
        Tag
    }
}
