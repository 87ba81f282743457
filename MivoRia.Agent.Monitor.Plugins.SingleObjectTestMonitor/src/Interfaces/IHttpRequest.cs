/*
 * Disposable web request built on an ICurlEasy handle. Initialize receives policy, context, proxy
 * URI and cancellation token. Other members set the URL, proxy credentials, resolved address and
 * SNI value, and update headers from the policy.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal interface IHttpRequest: IWebRequest, IDisposable
    {
        ICurlEasy Easy { get; set; }

        void Initialize(ISnoMonitorTestSessionPolicy policy, IMonitorContext context, Uri proxyUri, CancellationToken cancellationToken);

        void SetUrl(Uri url, ISnoMonitorTestSessionPolicy policy, Uri proxiUrl);

        void SetProxyAuthenticationParameters(string domain, string username, string password);

        void SetResolvedIpAddress(string address);

        void SetSniValue(string address);

        void UpdateHeaders(ISnoMonitorTestSessionPolicy policy);
    }
}
