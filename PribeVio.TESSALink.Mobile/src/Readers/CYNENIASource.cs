/*
 * Names the two CYNENIASource values, Infrared and RFID.
 */
namespace PribeVio.TESSALink.Mobile.Readers
{
    public enum CYNENIASource
    {
        Infrared,
        RFID
    }
}
