/*
 * Declares a single asynchronous handler that view models pass caught exceptions to.
 */
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface IExceptionHandlerService
    {
        Task HandleError(Exception ex);
    }
}
