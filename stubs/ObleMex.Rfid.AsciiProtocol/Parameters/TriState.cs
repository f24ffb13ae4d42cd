// Stands in for ObleMex.Rfid.AsciiProtocol.Parameters.TriState of the ObleMex RFID reader SDK.
namespace ObleMex.Rfid.AsciiProtocol.Parameters
{
    /// <summary>
    /// A switch parameter of a command: on, off, or left as the reader has it.
    /// </summary>
    public enum TriState
    {
        NotSpecified,
        Yes,
        No
    }

    internal static class TriStateExtensions
    {
        public static string ToArgument(this TriState value, string option)
        {
            switch (value)
            {
                case TriState.Yes:
                    return $" {option} on";
                case TriState.No:
                    return $" {option} off";
                default:
                    return string.Empty;
            }
        }
    }
}
