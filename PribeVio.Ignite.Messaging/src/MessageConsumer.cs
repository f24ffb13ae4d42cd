/*
 * Implements IMessageConsumer with empty method bodies, so registering a handler neither stores
 * nor invokes anything.
 */
using System;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Messaging
{
    public class MessageConsumer : IMessageConsumer
    {
        public void RegisterDomainEntityMessageHandler<T>(Func<object, Task> function) where T : DomainEntity
        {
        }

        public void RegisterMessageHandler()
        {
        }
    }
}
