using System.Net.Mail;

namespace PribeVio.Ignite.Services.EmailService
{
    /// <summary>
    /// Email Service
    /// </summary>
    public interface IEmailService
    {
        /// <summary>
        /// Sends the specified title.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="to">To.</param>
        /// <param name="body">The body.</param>
        /// <param name="isBodyHtml">if set to <c>true</c> [is body HTML].</param>
        /// <param name="base64HtmlImages">The base64 HTML images.</param>
        /// <param name="attachments">The attachments.</param>
        void Send(string title, string[] to, string body, bool isBodyHtml = false, string[] base64HtmlImages = null, System.Net.Mail.Attachment[] attachments = null);
    }
}
