using System.Net;
using System.Text;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using Xunit;

namespace HawkNode.Tests;

/// <summary>
/// The WinHttp members the node's single-object and emulated jobs drive (managed redirects and DNS, connection
/// numbering, per-URL limits, cancel), against a listener on 127.0.0.1.
/// </summary>
public class WinHttpNodeTests
{
    /// <summary>
    /// Picks a free port by briefly binding a TCP listener to port 0. Another process can take that
    /// port before HttpListener starts, so the first three start failures retry with a new port and
    /// the fourth one propagates.
    /// </summary>
    private static (HttpListener listener, int port) Serve(Action<HttpListenerContext> handle)
    {
        for (int attempt = 0; ; attempt++)
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://*:{port}/");
            try
            {
                listener.Start();
            }
            catch (HttpListenerException) when (attempt < 3)
            {
                continue;
            }
            Task.Run(() =>
            {
                // Once the listener is disposed, GetContext throws and IsListening turns false,
                // which ends the loop. Handler exceptions are swallowed, so one bad request does
                // not stop the server.
                while (listener.IsListening)
                {
                    try
                    {
                        handle(listener.GetContext());
                    }
                    catch (Exception)
                    {
                    }
                }
            });
            return (listener, port);
        }
    }

    [Fact]
    public void Managed_redirect_keeps_the_location_and_the_resolve_override()
    {
        var (listener, port) = Serve(c =>
        {
            if ("/old" == c.Request.Url.AbsolutePath)
            {
                c.Response.StatusCode = 302;
                c.Response.RedirectLocation = "/new";
            }
            c.Response.Close();
        });
        using (listener)
        {
            // With redirects not followed, Run returns on the 302 and exposes its location instead
            // of fetching /new.
            var http = new WinHttp { AllowRedirectsOverride = false, TimeoutMSec = 5000 };
            string reported = null;
            http.OnPreResolve += (_, e) => { e.IsOverride = true; e.IPAddress = "127.0.0.1"; };
            http.OnResolve += (_, e) => reported = e.IPAddress;
            http.OnConnection += (_, e) => e.ConnectionIndex = 7;

            Assert.True(http.Run($"http://node.invalid:{port}/old", "User-Agent: hawk-test"));
            Assert.Equal(302, http.ReturnCode);
            // The relative Location "/new" is reported as an absolute URL on the original host and
            // port.
            Assert.Equal($"http://node.invalid:{port}/new", http.RedirectLocation);
            Assert.Equal("127.0.0.1", reported);
            Assert.Equal(7, http.ConnectionIndex);
            Assert.Equal("node.invalid", http.ServerName);
            Assert.Equal("User-Agent: hawk-test", http.GetRequestHeader("User-Agent:"));
            Assert.True(http.HasNoErrorCode);
        }
    }

    [Fact]
    public void A_response_over_the_url_byte_limit_and_a_cancelled_request_fail_with_their_codes()
    {
        var (listener, port) = Serve(c =>
        {
            if ("/slow" == c.Request.Url.AbsolutePath)
            {
                // The delay must outlast the 300 ms before Cancel, so the cancel lands while the
                // request is waiting.
                Thread.Sleep(3000);
            }
            byte[] body = Encoding.ASCII.GetBytes(new string('x', 4096));
            c.Response.OutputStream.Write(body, 0, body.Length);
            c.Response.Close();
        });
        using (listener)
        {
            // The 4096-byte body is cut at the 1000-byte limit: the request fails as incomplete,
            // with exactly 1000 bytes kept.
            var http = new WinHttp { MaxBytesPerUrlOverride = 1000, TimeoutMSec = 10000 };
            Assert.False(http.Run($"http://127.0.0.1:{port}/big"));
            Assert.Equal(WinHttpErrorCode.WinHttp_Incomplete_Response_Body, http.ErrorCode);
            Assert.Equal(1000, http.ResponseDataLength);

            http.MaxBytesPerUrlOverride = 0;
            var cancel = Task.Run(() => { Thread.Sleep(300); http.Cancel(); });
            Assert.False(http.Run($"http://127.0.0.1:{port}/slow"));
            cancel.Wait();
            Assert.Equal(WinHttpErrorCode.WinHttpOperationCanceled, http.ErrorCode);
            Assert.False(http.HasNoErrorCode);
        }
    }
}
