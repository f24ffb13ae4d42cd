/*
 * Starts an HttpListener on a loopback port that was free at construction and runs a background
 * loop. For each request, the loop records the body, method and headers in the public properties
 * and then writes the fixed status, reason phrase, content type and body. The properties hold only
 * the latest request, so a test reads them after its single call has returned. Dispose stops the
 * listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Framework.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 that answers every request with one canned response and keeps
    /// what it received, so tests can drive HttpRepository over a real socket.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LocalHttpServer(int statusCode, string reasonPhrase, string contentType, string body)
        {
            // Binding a TcpListener to port 0 lets the operating system pick a free port; it is
            // released again so HttpListener can take it.
            int port = FreePort();
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // The loop runs as a discarded task, so the constructor returns as soon as the
            // listener has started.
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // Stopping or closing the listener makes this wait throw; the catch
                        // returns and ends the loop without an unobserved error.
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        RequestBody = reader.ReadToEnd();
                    }
                    RequestMethod = context.Request.HttpMethod;
                    // Keys compare case-insensitively, so a lookup such as "Authorization" works
                    // however the client cased the header name.
                    RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (string key in context.Request.Headers.AllKeys)
                    {
                        RequestHeaders[key] = context.Request.Headers[key];
                    }

                    context.Response.StatusCode = statusCode;
                    context.Response.StatusDescription = reasonPhrase;
                    // A null body is sent as empty content.
                    byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                    // With a null content type, the Content-Type header is left unset.
                    if (contentType != null)
                    {
                        context.Response.ContentType = contentType;
                    }
                    // The exact length is set before any body bytes are written.
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Closing the response sends it and frees the connection for the next request.
                    context.Response.Close();
                }
            });
        }

        public string BaseUrl { get; }

        public string RequestBody { get; private set; }

        public Dictionary<string, string> RequestHeaders { get; private set; }

        public string RequestMethod { get; private set; }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }

        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}
