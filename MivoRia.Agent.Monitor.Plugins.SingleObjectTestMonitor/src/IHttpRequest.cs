/*
 * Describes one HTTP request: beyond IWebRequest it carries its own curl handle, logger,
 * status-line parser and timing source, plus URL, TLS, credential, SNI, HTTP version and
 * cancellation settings.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.Security.Cryptography.X509Certificates;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    internal interface IHttpRequest : IWebRequest
    {
        /// <summary>
        /// Settable, so any ICurlEasy, such as CurlEasyWrapper, can be supplied from outside.
        /// </summary>
        ICurlEasy Easy { get; set; }

        void SetUrl(Uri url);

        ILog Log { get; set; }

        IHttpUtility HttpUtility { get; set; }

        ITimingProvider TimingProvider { get; set; }

        string CaInfo { get; set; }

        HttpVersion HttpVersion { get; set; }

        int MaxLogDumpLength { get; set; }

        string Username { get; set; }

        string Password { get; set; }

        string SniAddress { get; set; }

        CancellationToken CancellationToken { get; set; }

        bool IsAuthenticationRequired { get; set; }

        bool IsSniExtensionRequired { get; set; }

        int AuthenticationScheme { get; set; }

        X509Certificate2Collection ClientCertificates { get; set; }

    }
}
