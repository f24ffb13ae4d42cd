/*
 * Concrete job message adding a JSON "id" to JobMessage's fields.
 */
using Newtonsoft.Json;
using System;

namespace PribeVio.Ignite.Messages.Jobs
{
  public class JobOutputMessage : JobMessage<JobOutputMessage>, IJobOutputMessage
  {
    [JsonProperty("id")]
    public String Id { get; set; }
  }
}
