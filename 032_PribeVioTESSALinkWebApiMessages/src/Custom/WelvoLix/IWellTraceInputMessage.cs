using PribeVio.Ignite.Messages;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Custom.WelvoLix
{
    /// <summary>
    /// Request body of the well trace reading.
    /// </summary>
    public interface IWellTraceInputMessage : IMessage, IInputMessage
    {
        string ChipId { get; set; }
        string FileInternalName { get; set; }
        string ReaderId { get; set; }
        System.DateTime? Timestamp { get; set; }
    }
}
