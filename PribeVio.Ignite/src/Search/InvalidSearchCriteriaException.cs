using System;

namespace PribeVio.Ignite.Search
{
    /// <summary>
    /// Thrown when search criteria cannot be built or turned into an expression.
    /// </summary>
    public class InvalidSearchCriteriaException : IgniteException
    {
        public InvalidSearchCriteriaException() : this(null, null)
        {

        }

        public InvalidSearchCriteriaException(string message) : this(message, null)
        {

        }

        public InvalidSearchCriteriaException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
