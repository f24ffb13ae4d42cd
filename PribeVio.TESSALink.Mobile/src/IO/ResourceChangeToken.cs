/*
 * Change token that never reports a change and never invokes a callback, so watchers of embedded
 * resources see them as static.
 */
using Microsoft.Extensions.Primitives;

using System;

namespace PribeVio.TESSALink.Mobile.IO
{
    public class ResourceChangeToken : IChangeToken
    {
        public bool ActiveChangeCallbacks => false;

        public bool HasChanged => false;

        public IDisposable RegisterChangeCallback(Action<object> callback, object state)
        {
            return null;
        }
    }
}
