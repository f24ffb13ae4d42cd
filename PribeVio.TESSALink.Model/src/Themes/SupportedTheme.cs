namespace PribeVio.TESSALink.Model.Themes
{
    /// <summary>
    /// The themes a tenant can choose. Stored and listed as numbers (no string converter).
    /// </summary>
    public enum SupportedTheme
    {
        SmartDefault
    }
}
