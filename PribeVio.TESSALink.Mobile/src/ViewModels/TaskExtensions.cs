/*
 * Awaits a task without handing it back to the caller, and passes any exception it throws to the
 * optional handler, or drops it when no handler is given.
 */
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Mobile.ViewModels
{
    public static class TaskExtensions
    {
        public static async void FireAndForgetSafeAsync(this Task task, IErrorHandler handler = null)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                handler?.HandleError(ex);
            }
        }
    }
}
