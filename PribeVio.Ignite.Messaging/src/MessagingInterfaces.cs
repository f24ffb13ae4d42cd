/*
 * Declares the consumer and sender contracts implemented by MessageConsumer and MessageSender.
 */
using System;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Messaging
{
    public interface IMessageConsumer
    {
        /// <summary>
        /// T is restricted to DomainEntity types, while the handler itself takes an untyped object
        /// and returns a Task.
        /// </summary>
        void RegisterDomainEntityMessageHandler<T>(Func<object, Task> function)
            where T : DomainEntity;

        void RegisterMessageHandler();
    }

    public interface IMessageSender
    {
        Task Send<T>(T messageBody);
        Task SendCustom<T>(T messageBody);
    }
}
