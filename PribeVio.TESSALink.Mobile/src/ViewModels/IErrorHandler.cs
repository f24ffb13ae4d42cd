using System;

namespace PribeVio.TESSALink.Mobile.ViewModels
{
    /// <summary>
    /// Declares the method required for concrete error handlers.
    /// </summary>
    public interface IErrorHandler
    {
        /// <summary>
        /// Logs the specified error.
        /// </summary>
        /// <param name="ex">The <see cref="Exception"/> to log.</param>
        void HandleError(Exception ex);
    }
}
