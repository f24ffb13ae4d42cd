/*
 * Input form of a job, adding nothing to MyJobMessage.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Jobs
{
    public class MyJobInputMessage : MyJobMessage<MyJobInputMessage>, IMyJobInputMessage
    {
    }
}
