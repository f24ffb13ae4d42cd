/*
 * Input naming an asset, a schedule and a template by id. Without JsonProperty, the serializer's
 * default settings bind the C# property names.
 */
using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    public class CreateScheduleFormInputMessage : IInputMessage
    {        
        public string AssetId { get; set; }
        public string ScheduleId { get; set; }
        public string TemplateId { get; set; }        
    }
}
