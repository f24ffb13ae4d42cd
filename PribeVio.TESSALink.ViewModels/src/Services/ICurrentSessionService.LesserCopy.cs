/*
 * AboutViewModel reads GetUseConnectedServices to show Online or Offline. Environment is settable,
 * and GetToken returns an AuthenticationToken.
 */
using System;
using PribeVio.Ignite.Security;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface ICurrentSessionService
    {
        string Environment { get; set; }
        AuthenticationToken GetToken();
        bool GetUseConnectedServices();
    }
}
