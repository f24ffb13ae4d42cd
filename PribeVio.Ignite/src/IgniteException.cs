/*
 * Serves as the library's base exception type, and each constructor chains into the
 * message-and-inner-exception one.
 */
using System;

namespace PribeVio.Ignite
{
    public class IgniteException : Exception
    {
        public IgniteException() : this(null, null)
        {

        }

        public IgniteException(string message) : this(message, null)
        {

        }

        public IgniteException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
