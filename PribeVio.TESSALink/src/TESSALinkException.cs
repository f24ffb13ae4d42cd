/*
 * An IgniteException subtype whose three constructors all chain into the
 * message-and-inner-exception constructor.
 */
using PribeVio.Ignite;
using System;

namespace PribeVio.TESSALink
{
    /// <summary>
    /// Specific exception type that extends IgniteException
    /// </summary>
    public class TESSALinkException : IgniteException
    {
        /// <summary>
        /// The empty form passes a null message and, through the next overload, a null inner
        /// exception.
        /// </summary>
        public TESSALinkException() : this((string)null) { }
        public TESSALinkException(string message) : this(message, null) { }
        public TESSALinkException(string message, Exception innerException) : base(message, innerException) { }
    }
} 
