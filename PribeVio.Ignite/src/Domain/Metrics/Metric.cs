/*
 * Records one timed operation for a tenant and user as a metric entity. It captures the feature
 * and operation names, the previous value, the request and the response, together with start and
 * end times. Request and response sizes are measured by serialising each to JSON with reference
 * loops ignored and taking the string length. The response stays in memory but is excluded from
 * JSON, so only its size is persisted.
 */
using Newtonsoft.Json;
using System;

namespace PribeVio.Ignite.Domain.Metrics
{
    public class Metric : DomainEntity, IMetric, IAggregateRoot
    {
        /// <summary>
        /// The constructor is internal, so code outside the assembly creates metrics through the
        /// CreateNew overloads.
        /// </summary>
        internal Metric()
        {
        }

        [JsonProperty("endDate")]
        public DateTime EndDate { get; private set; }

        [JsonProperty("featureName")]
        public string FeatureName { get; private set; }

        [JsonProperty("operationName")]
        public string OperationName { get; private set; }

        [JsonProperty("previousValue")]
        public object PreviousValue { get; private set; }

        [JsonProperty("request")]
        public object Request { get; private set; }

        [JsonProperty("requestSizeInBytes")]
        public long RequestSizeInBytes { get; private set; }

        /// <summary>
        /// Because this is ignored by JSON, a metric read back from storage has a null Response,
        /// and a copy made from it gets ResponseSizeInBytes 0.
        /// </summary>
        [JsonIgnore]
        public object Response { get; private set; }

        [JsonProperty("responseSizeInBytes")]
        public long ResponseSizeInBytes { get; private set; }

        [JsonProperty("startDate")]
        public DateTime StartDate { get; private set; }

        [JsonProperty("userId")]
        public string UserId { get; private set; }

        public static Metric CreateNew(string tenantId, string userId, string featureName, string operationName, object previousValue, object request, object response, DateTime startDate, DateTime endDate)
        {
            var metric = new Metric()
            {
                EndDate = endDate,
                FeatureName = featureName,
                OperationName = operationName,
                PreviousValue = previousValue,
                Request = request,
                StartDate = startDate,
                UserId = userId,
                TenantId = tenantId
            };

            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            // A null request or response leaves the matching size at its default of 0.
            if (request != null)
            {
                // Length counts UTF-16 characters of the JSON text, not encoded bytes. For
                // example, a request with A = "é" serialises to {"A":"é"} and is stored as 9,
                // although it takes 10 bytes in UTF-8.
                metric.RequestSizeInBytes = JsonConvert.SerializeObject(request, settings).Length;
            }

            if (response != null)
            {
                metric.ResponseSizeInBytes = JsonConvert.SerializeObject(response, settings).Length;
            }

            return metric;
        }

        public static Metric CreateNew(string tenantId, IMetric metric)
        {
            // The cast requires the argument to be a Metric; any other IMetric implementation
            // throws InvalidCastException. The sizes are recomputed here rather than copied.
            return CreateNew(tenantId, metric.UserId, metric.FeatureName, metric.OperationName, metric.PreviousValue, metric.Request, ((Metric)metric).Response, metric.StartDate, metric.EndDate);
        }
    }
}
