/*
 * Implements IMessageSender by returning an already-completed task from both send methods, so
 * awaiting callers continue at once.
 */
using System.Threading.Tasks;

namespace PribeVio.Ignite.Messaging
{
    public class MessageSender : IMessageSender
    {
        public Task Send<T>(T messageBody)
        {
            return Task.CompletedTask;
        }

        public Task SendCustom<T>(T messageBody)
        {
            return Task.CompletedTask;
        }
    }
}
