/*
 * Platform services for view models: base and temp directory paths, a connectivity flag, a
 * settable login type, an X509Certificate2, closing, hiding the keyboard, launching a browser and
 * opening files. OpenFile has a tenant and internal-name overload with an optional display name,
 * plus a Uri overload. OpenFileDialog returns a TempAttachment and takes an optional filter.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.Shared;

namespace PribeVio.TESSALink.ViewModels
{
    public interface IApplicationManager
    {
        string ApplicationBaseDirectory { get; }
        string ApplicationTempDirectory { get; }
        bool HasInternet { get; }
        LoginType LoginType { get; set; }
        X509Certificate2 X509Certificate2 { get; }

        void Close();
        void HideKeyboard();
        void LaunchWebBrowser(Uri uri);
        Task OpenFile(string tenantId, string internalName, string name = null);
        Task OpenFile(Uri uri);
        TempAttachment OpenFileDialog(string filter = null);
    }
}
