/*
 * Declares a single asynchronous send for a tenant. It takes a title, recipients and a body.
 * Callers can also pass an HTML flag, base64 inline images and attachments.
 */
using PribeVio.Ignite;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain {
    public interface IEmailDomainService : IDomainService {
        Task SendEmail(string tenantId, string title, string[] to, string body, bool isBodyHtml = false, string[] base64HtmlImages = null, string[] attachments = null);
    }
}
