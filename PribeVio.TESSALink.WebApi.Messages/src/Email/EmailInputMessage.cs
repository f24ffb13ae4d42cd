/*
 * Plain JSON body for an email: recipients, title, body, attachments and inline images. Nothing is
 * validated, so any array or string may be null, and a missing isBodyHtml reads as false.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Email
{
    public class EmailInputMessage
    {
        [JsonProperty("attachments")]
        public string[] Attachments { get; set; }
        [JsonProperty("base64HtmlImages")]
        public string[] Base64HtmlImages { get; set; }
        [JsonProperty("body")]
        public string Body { get; set; }
        [JsonProperty("isBodyHtml")]
        public bool IsBodyHtml { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("to")]
        public string[] To { get; set; }
    }
}
