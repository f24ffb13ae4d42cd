using System;

namespace PribeVio.TESSALink
{
    /// <summary>
    /// Specific exception type for items that could not be found
    /// </summary>
    public class TESSALinkNotFoundException : Exception
    {
        /// <summary>
        /// Derives from Exception, not TESSALinkException, so handlers catching TESSALinkException
        /// never catch this one.
        /// </summary>
        public TESSALinkNotFoundException() : this((string)null) { }
        public TESSALinkNotFoundException(string message) : this(message, null) { }
        public TESSALinkNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
