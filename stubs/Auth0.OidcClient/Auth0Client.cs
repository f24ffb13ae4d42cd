// Stands in for Auth0.OidcClient on Android: signs the user in with the authorization code flow (PKCE) at the
// configured Auth0 domain through IdentityModel.OidcClient. The sign-in page opens in the browser (an intent), and
// the browser's redirect to the app comes back through the activity's OnNewIntent to ActivityMediator.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IdentityModel.OidcClient.Results;

namespace Auth0.OidcClient
{
    public class Auth0ClientOptions
    {
        public string Domain { get; set; }

        public string ClientId { get; set; }

        public string Scope { get; set; } = "openid profile email";
    }

    public class Auth0Client
    {
        private readonly IdentityModel.OidcClient.OidcClient _oidcClient;

        public Auth0Client(Auth0ClientOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (string.IsNullOrEmpty(options.Domain)) throw new ArgumentException("The Auth0 domain is required.", nameof(options));
            var packageName = Android.App.Application.Context.PackageName;
            _oidcClient = new IdentityModel.OidcClient.OidcClient(new OidcClientOptions
            {
                Authority = $"https://{options.Domain}",
                ClientId = options.ClientId,
                Scope = options.Scope,
                // The redirect the app's intent filter receives: scheme = package, path = /android/<package>/callback.
                RedirectUri = $"{packageName}://{options.Domain}/android/{packageName}/callback",
                Browser = new ActivityBrowser(),
                IdentityTokenValidator = new IdTokenValidator(),
            });
        }

        /// <summary>Opens the sign-in page (with the extra parameters, e.g. audience) and completes the sign-in.</summary>
        public Task<LoginResult> LoginAsync(object extraParameters = null, CancellationToken cancellationToken = default)
        {
            var request = new LoginRequest { FrontChannelExtraParameters = new Parameters(ToDictionary(extraParameters)) };
            return _oidcClient.LoginAsync(request, cancellationToken);
        }

        public Task<UserInfoResult> GetUserInfoAsync(string accessToken) => _oidcClient.GetUserInfoAsync(accessToken);

        private static IEnumerable<KeyValuePair<string, string>> ToDictionary(object values)
        {
            if (values == null) return Enumerable.Empty<KeyValuePair<string, string>>();
            if (values is IDictionary<string, string> dictionary) return dictionary;
            return values.GetType().GetProperties()
                .Select(p => new KeyValuePair<string, string>(p.Name, p.GetValue(values)?.ToString()))
                .Where(p => p.Value != null)
                .ToList();
        }
    }

    /// <summary>Carries the browser's redirect (or a cancel) from the activity to the waiting sign-in.</summary>
    public class ActivityMediator
    {
        public delegate void MessageReceivedEventHandler(string message);

        public static ActivityMediator Instance { get; } = new ActivityMediator();

        public event MessageReceivedEventHandler ActivityMessageReceived;

        public void Send(string response) => ActivityMessageReceived?.Invoke(response);

        public void Cancel() => Send("UserCancel");
    }

    /// <summary>Opens the sign-in URL in the browser and waits for the redirect to come back to the activity.</summary>
    internal sealed class ActivityBrowser : IBrowser
    {
        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            var result = new TaskCompletionSource<BrowserResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            void OnMessage(string message)
            {
                // Intents without data (e.g. an NFC tag) are not the redirect.
                if (message == null) return;
                if (message != "UserCancel" && !message.StartsWith(options.EndUrl, StringComparison.OrdinalIgnoreCase)) return;
                ActivityMediator.Instance.ActivityMessageReceived -= OnMessage;
                result.TrySetResult(message == "UserCancel"
                    ? new BrowserResult { ResultType = BrowserResultType.UserCancel }
                    : new BrowserResult { ResultType = BrowserResultType.Success, Response = message });
            }
            ActivityMediator.Instance.ActivityMessageReceived += OnMessage;
            cancellationToken.Register(() =>
            {
                ActivityMediator.Instance.ActivityMessageReceived -= OnMessage;
                result.TrySetResult(new BrowserResult { ResultType = BrowserResultType.UserCancel });
            });

            var intent = new Intent(Intent.ActionView);
            intent.SetData(Android.Net.Uri.Parse(options.StartUrl));
            intent.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
            return result.Task;
        }
    }
}
