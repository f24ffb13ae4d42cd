using Microsoft.Extensions.Primitives;
using System;

namespace PribeVio.Ignite.Mobile.Primitives
{
    //Ref: https://github.com/dotnet/aspnetcore/blob/master/src/StaticFiles/src/PhysicalFileProvider.cs
    public class ResourceChangeToken : IChangeToken
    {
        #region IChangeToken Implementation

        /// <see cref="IChangeToken.ActiveChangeCallbacks"/>
        public bool ActiveChangeCallbacks => false;

        /// <see cref="IChangeToken.HasChanged"/>
        public bool HasChanged => false;

        /// <see cref="IChangeToken.RegisterChangeCallback(Action{Object}, Object)"/>
        public IDisposable RegisterChangeCallback(Action<Object> callback, Object state) => null;

        #endregion
    }
}
