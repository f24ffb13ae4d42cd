/*
 * Input form of a job task, adding nothing to MyJobTaskMessage.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Jobs
{
    public class MyJobTaskInputMessage : MyJobTaskMessage<MyJobTaskInputMessage>, IMyJobTaskInputMessage
    {
    }
}
