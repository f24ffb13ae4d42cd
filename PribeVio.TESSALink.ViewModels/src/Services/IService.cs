/*
 * A single method, Configure, that takes a parameterless Action delegate.
 */
using System;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface IService
    {
        void Configure(Action action);
    }
}
