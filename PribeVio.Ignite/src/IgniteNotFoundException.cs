/*
 * Signals a not-found condition. It can also be caught as IgniteException, and its constructors
 * chain the same way as that class's constructors.
 */
using System;

namespace PribeVio.Ignite
{
    public class IgniteNotFoundException : IgniteException
    {
        public IgniteNotFoundException() : this(null, null)
        {

        }

        public IgniteNotFoundException(string message) : this(message, null)
        {

        }

        public IgniteNotFoundException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
