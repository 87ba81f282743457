/*
 * Disposable HTTP client for a target Uri. It offers setters for the URL, SNI values, resolved
 * address and proxy authentication, plus SendRequest, and exposes response code, content length
 * and header size. SetUrl can skip updating the metric URL.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;
using System;
using System.Net;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal interface IHttpClient: IDisposable
    {
        string Host { get; }

        bool IsInternalHostHeader { set; get; }

        HttpStatusCode ResponseCode { get; }

        long ResponseContentLength { get; }

        int ResponseHeaderSize { get; }

        Uri Url { get; }

        void SendRequest();

        void SetProxyAuthenticationParameters();

        void SetResolvedIpAddress(IPAddress sniAddress);

        void SetSniValues(string sniHost, IPAddress sniAddress);

        void SetUrl(Uri uri, UpdateMetricUrl isUpdateMetricUrl = UpdateMetricUrl.Yes);

        bool UseRedirectUrl();
    }
}
