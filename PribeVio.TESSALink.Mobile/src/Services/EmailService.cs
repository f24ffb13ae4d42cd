/*
 * Implements the email service contract with two Send overloads, one of them taking attachments,
 * whose bodies are empty, so calling either sends nothing and throws nothing.
 */
using PribeVio.Ignite.Services.EmailService;
using Newtonsoft.Json;
using System.Net.Mail;

namespace PribeVio.TESSALink.Mobile.Services
{
    public class EmailService : IEmailService
    {
        public EmailService()
        {
        }

        public void Send(string title, string[] to, string body, bool isBodyHtml = false, string[] base64HtmlImages = null)
        { }

        public void Send(string title, string[] to, string body, bool isBodyHtml = false, string[] base64HtmlImages = null, Attachment[] attachments = null)
        { }
    }
}
