/*
 * Sends an email by posting a message to a remote email service over HTTP. The constructor
 * resolves that service's base address from the configured external service list. SendEmail wraps
 * the subject, recipients, body and optional images and attachments into one message, posted under
 * the current user's tenant with a bearer token.
 */
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.WebApi.Messages.Email;
using Microsoft.Extensions.Options;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Linq;
using PribeVio.Ignite;


namespace PribeVio.TESSALink.Domain.Http;


[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
[ConnectedDomainService]
public class EmailHttpDomainService : DomainService, IEmailDomainService
{
    private readonly IHttpRepository _httpRepository;
    private readonly ICurrentUser _currentUser;
    private readonly string baseUrl;

    #region Constructor
    public EmailHttpDomainService(IApplicationContext applicationContext, IOptions<ExternalServiceOptions> options, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
    {
        _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
        _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
        // Takes the first entry in list order named "*" or "email", so a wildcard listed ahead of
        // an email entry wins. With no match, baseUrl stays null and string concatenation later
        // treats it as empty.
        var requestUrl = options.Value.ServiceUris.FirstOrDefault(x => x.ServiceName == "*" || x.ServiceName == "email");
        if (requestUrl != null)
        {
            baseUrl = requestUrl.ServiceBaseUri;
        }
    }
    #endregion

    #region Private/Public Methods
    private string AccessToken => "Bearer " + _currentUser.AccessToken;
    public async Task SendEmail(string tenantId, string title, string[] to, string body, bool isBodyHtml = false, string[] base64HtmlImages = null, string[] attachments = null)
    {
        await _httpRepository.Post<EmailInputMessage>(baseUrl + "/tenant/" + _currentUser.TenantId + "/email", AccessToken, new EmailInputMessage
        {
            Base64HtmlImages = base64HtmlImages,
            Body = body,
            IsBodyHtml = isBodyHtml,
            Title = title,
            To = to,
            Attachments = attachments
        });
    }
    #endregion
}
