
/*
 * Seven import kinds; Asset_Template and Form_Template keep underscores in their names.
 */
namespace PribeVio.TESSALink.ViewModels.Import
{
    public enum ImportTypes
    {
        Asset,
        Asset_Template,
        Attribute,
        Customer,
        Form,
        Form_Template,
        Location
    }
}
