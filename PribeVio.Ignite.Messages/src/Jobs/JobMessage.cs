/*
 * Carries job details under camelCase JSON keys set by Json.NET attributes. A deriving type passes
 * itself as T, so Message<T>.Create builds that concrete type when copying matching properties in.
 */
using PribeVio.Ignite.Jobs;
using Newtonsoft.Json;
using System;

namespace PribeVio.Ignite.Messages.Jobs
{
  public abstract class JobMessage<T> : Message<T>, IJobMessage, IJob
  {
    [JsonProperty("attachment")]
    public Attachment Attachment { get; set; }
    [JsonProperty("duration")]
    public TimeSpan? Duration { get; set; }
    [JsonProperty("endDate")]
    public DateTime? EndDate { get; set; }
    [JsonProperty("error")]
    public String Error { get; set; }
    [JsonProperty("errorMessage")]
    public String ErrorMessage { get; set; }
    [JsonProperty("jobType")]
    public JobType JobType { get; set; }
    [JsonProperty("name")]
    public String Name { get; set; }
    /// <summary>
    /// Declared as Object, so Json.NET deserializes a JSON object or array here into a JToken, not
    /// a specific class.
    /// </summary>
    [JsonProperty("parameters")]
    public Object Parameters { get; set; }
    [JsonProperty("requestedBy")]
    public string RequestedBy { get; set; }
    [JsonProperty("startDate")]
    public DateTime? StartDate { get; set; }
    [JsonProperty("status")]
    public JobStatus Status { get; set; }
  }
}
