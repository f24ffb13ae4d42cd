/*
 * Settable trace record tying a chip id to a reader, a file name and an optional timestamp.
 */
using System;

namespace PribeVio.TESSALink.Model.Custom.WelvoLix
{
    public interface IWellTraceData
    {
        string ChipId { get; set; }
        string FileInternalName { get; set; }
        string ReaderId { get; set; }
        DateTime? Timestamp { get; set; }
    }
}
