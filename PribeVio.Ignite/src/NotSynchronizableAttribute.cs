using System;

namespace PribeVio.Ignite
{
    /// <summary>
    /// Use with Domain Types in order to prevent types from being synced down.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NotSynchronizableAttribute : Attribute
    {
    }
}
