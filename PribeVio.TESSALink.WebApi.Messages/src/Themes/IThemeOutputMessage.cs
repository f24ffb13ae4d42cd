using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Themes
{
    /// <summary>
    /// Response shape of a theme.
    /// </summary>
    public interface IThemeOutputMessage : IOutputMessage
    {
    }
}
