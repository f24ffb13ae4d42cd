using System;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace PribeVio.Ignite.Services.EmailService
{
    /// <summary>
    /// EmailService
    /// </summary>
    public class EmailService : IEmailService
    {
        #region Private Fields

        /// <summary>
        /// Supplies server, port, SSL, credentials, sender address and the on/off switch.
        /// </summary>
        private readonly EmailServerOptions emailServerOptions;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailService"/> class.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <exception cref="System.ArgumentNullException">
        /// options
        /// or
        /// Value
        /// </exception>
        public EmailService(Microsoft.Extensions.Options.IOptions<EmailServerOptions> options)
        {
            _ = options ?? throw new ArgumentNullException(nameof(options));
            // Reading Value binds the configured options now, so a missing instance fails at
            // construction rather than at the first send.
            this.emailServerOptions = options.Value ?? throw new ArgumentNullException(nameof(options.Value));
        }

        #endregion

        /// <summary>
        /// Sends the specified title.
        /// </summary>
        /// <param name="subject">The subject.</param>
        /// <param name="to">To.</param>
        /// <param name="body">The body.</param>
        /// <param name="isBodyHtml">if set to <c>true</c> [is body HTML].</param>
        /// <param name="base64HtmlImages">The base64 HTML images.</param>
        /// <param name="attachments">The attachments.</param>
        /// <exception cref="IgniteException">Email error - Details: {e}</exception>
        public void Send(string subject, string[] to, string body, bool isBodyHtml = false, string[] base64HtmlImages = null, System.Net.Mail.Attachment[] attachments = null)
        {
            try
            {
                // Check if email server options are enabled.
                if (this.emailServerOptions.IsEnabled)
                {
                    SmtpClient smtpClient = new SmtpClient(this.emailServerOptions.Server)
                    {
                        Port = this.emailServerOptions.Port,
                        EnableSsl = this.emailServerOptions.EnableSsl,
                        DeliveryMethod = SmtpDeliveryMethod.Network,
                        UseDefaultCredentials = false,
                        Credentials = new NetworkCredential(this.emailServerOptions.UserName, this.emailServerOptions.Password)
                    };

                    MailMessage mail = new MailMessage
                    {
                        From = new MailAddress(this.emailServerOptions.From),
                        IsBodyHtml = isBodyHtml,
                        Subject = subject
                    };

                    // Embedded images are attached only for an HTML body; plain text, or HTML
                    // without an image array, falls through to a plain Body instead.
                    if (isBodyHtml && base64HtmlImages != null)
                    {
                        AlternateView alterntateView = AlternateView.CreateAlternateViewFromString(body, null, "text/html");
                        for (int i = 0; i < base64HtmlImages.Length; i++)
                        {
                            byte[] file = Convert.FromBase64String(base64HtmlImages[i]);

                            // Create a new memory stream containing the image file.
                            MemoryStream MapFile = new MemoryStream(file);

                            // Create a new linked resource from that image file.
                            LinkedResource image = new LinkedResource(MapFile, "image/jpeg");
                            // The HTML body must reference each image by this id as
                            // "cid:html_img0", "cid:html_img1" and so on, in the order of
                            // base64HtmlImages; every image is sent as JPEG whatever its real
                            // format.
                            image.ContentId = string.Format("html_img{0}", i);

                            alterntateView.LinkedResources.Add(image);
                        }

                        mail.AlternateViews.Add(alterntateView);
                    }
                    else
                    {
                        // With images, Body stays empty and the HTML travels only in the alternate
                        // view.
                        mail.Body = body;
                    }

                    // A null recipient array throws here and is wrapped like any other error; an
                    // empty one leaves To empty.
                    foreach (var sendTo in to)
                    {
                        mail.To.Add(sendTo);
                    }

                    if (attachments != null)
                    {
                        foreach (var attached in attachments)
                        {
                            mail.Attachments.Add(attached);
                        }
                    }

                    smtpClient.Send(mail);
                }
            }
            catch (Exception e)
            {
                // Every failure, including bad base64, an invalid address or a server error,
                // surfaces as IgniteException carrying the full inner exception text.
                throw new IgniteException($"Email error - Details: {e}");
            }
        }
    }
}
