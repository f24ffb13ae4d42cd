/*
 * Sends an email for a tenant after turning the named attachment files into in-memory mail
 * attachments. The file service is resolved through the domain service proxy for the current
 * application mode, and the email service does the actual sending.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Messaging;
using PribeVio.Ignite.Services.EmailService;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using Attachment = System.Net.Mail.Attachment;

namespace PribeVio.TESSALink.Domain
{
    public class EmailDomainService : DomainService, IEmailDomainService
    {
        private readonly IEmailService _emailService;
        private readonly IFileDomainService _fileDomainService;

        public EmailDomainService
        (
            IApplicationContext applicationContext,
            IApplicationMode applicationMode,
            IDomainServiceProxy domainServiceProxy,
            IEmailService emailService
        ) : base(applicationContext)
        {
            this._emailService = emailService;
            this._fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode, null);
        }

        public async Task SendEmail(string tenantId, string title, string[] to, string body, bool isBodyHtml = false, string[] base64HtmlImages = null, string[] attachments = null)
        {
            var mailAttachments = new List<Attachment>();
            if (attachments != null && attachments.Any())
            { 
                foreach (string attachmentFileName in attachments)
                {
                    var attachmentFile = await _fileDomainService.GetFileByName(tenantId, attachmentFileName);
                    // Files that are not found are skipped silently, so the email still goes out
                    // with whatever attachments exist; each attachment keeps the requested file
                    // name.
                    if (attachmentFile != null)
                        mailAttachments.Add(new Attachment(new MemoryStream(attachmentFile.Contents), attachmentFileName));
                }
            }
            
            // An empty attachment array is passed when no attachments were given or none were
            // found.
            this._emailService.Send(title, to, body, isBodyHtml, base64HtmlImages, mailAttachments.ToArray());
        }
    }
}
