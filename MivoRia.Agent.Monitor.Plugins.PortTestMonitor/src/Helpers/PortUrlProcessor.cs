using System;
using System.Collections.Generic;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataKeys;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Helpers
{
    /// <summary>
    /// Runs one port test: resolves the host, connects (with TLS for tcps), sends the policy's
    /// data, reads the reply and times each phase. Failures end the run with an error code in the
    /// metric instead of an exception.
    /// </summary>
    internal class PortUrlProcessor : IUrlProcessor<PortTcpMetrics, PortMonitorTestSessionPolicy>
    {
        /// <summary>
        /// Reported when a connect, send or receive step is cancelled.
        /// </summary>
        private const string ErrorTooMuchTime = "common.results.error.other.too-much-time";

        private readonly ITimingProvider _timingProvider;
        private readonly ISocketServicesProvider _socketServicesProvider;
        private readonly ILog _log;
        private readonly IDnsResolver _dnsResolver;
        private readonly IResponseProcessor<PortResponseContent> _responseProcessor;
        private readonly IPortClientFactory _clientFactory;

        public PortUrlProcessor(ITimingProvider timingProvider, ISocketServicesProvider socketServicesProvider, ILog log,
            IDnsResolver dnsResolver, IResponseProcessor<PortResponseContent> responseProcessor, IPortClientFactory clientFactory)
        {
            _timingProvider = timingProvider;
            _socketServicesProvider = socketServicesProvider;
            _log = log;
            _dnsResolver = dnsResolver;
            _responseProcessor = responseProcessor;
            _clientFactory = clientFactory;
        }

        public IReadOnlyList<PortTcpMetrics> Process(Uri url, PortMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken)
        {
            // A URL without a port uses the policy's port: the secure one for tcps.
            var port = url.Port > 0 ? new InternetPort(url.Port)
                     : url.Scheme == "tcps" ? sessionPolicy.SecurePort : sessionPolicy.DefaultPort;
            var metrics = PortTcpMetrics.Create().With(port: port);

            var dnsResult = _dnsResolver.Resolve(url, sessionPolicy.DnsAddressSelectionStrategy);
            metrics.Accept(dnsResult);
            // A DNS error or a missing address ends the run before a client is made; the metric
            // then carries only the port and the DNS result.
            if (!string.IsNullOrEmpty(dnsResult.ErrorCode) || dnsResult.Address == null)
                return new[] { metrics };

            var getResult = new PortGetResult();
            try
            {
                // The client is disposed on every path: the early return after a failed connect,
                // an exception, or a normal end.
                using (var client = _clientFactory.Create(url))
                {
                    var begin = _timingProvider.GetTimestamp();
                    // ConnectTiming spans the whole Connect call; the SSL timing is taken from the
                    // client's own result.
                    var connectResult = client.Connect(dnsResult.HostName, dnsResult.Address, port, sessionPolicy, cancellationToken);
                    getResult.ConnectTiming = new TimeFrame(begin, _timingProvider.GetTimestamp());
                    getResult.SslTiming = connectResult.SslTiming;
                    // A connect error comes back as a code, not an exception; nothing is sent or
                    // read and the response processor is skipped.
                    if (!string.IsNullOrEmpty(connectResult.ErrorCode))
                    {
                        getResult.ErrorCode = connectResult.ErrorCode;
                        return new[] { metrics.Accept(getResult) };
                    }

                    // Null or empty send data skips the send step, and SendSize and SendTiming are
                    // not set here.
                    if (sessionPolicy.SendData != null && sessionPolicy.SendData.Length > 0)
                    {
                        begin = _timingProvider.GetTimestamp();
                        getResult.SendSize = client.SendData(sessionPolicy.SendData, sessionPolicy, cancellationToken).SendSize;
                        getResult.SendTiming = new TimeFrame(begin, _timingProvider.GetTimestamp());
                    }

                    begin = _timingProvider.GetTimestamp();
                    // A new buffer of ReadBufferSize bytes per run and one ReceiveData call; the
                    // reply is whatever that call returns.
                    var receiveResult = client.ReceiveData(new byte[sessionPolicy.ReadBufferSize], cancellationToken);
                    getResult.ReceiveTiming = new TimeFrame(begin, _timingProvider.GetTimestamp());
                    getResult.ReceiveSize = receiveResult.ReceiveSize;
                    getResult.ResponseData = receiveResult.Data;
                }
            }
            catch (Exception ex)
            {
                getResult.ErrorCode = GetErrorCode(ex);
                _log.Debug($"port test of {url} failed: {getResult.ErrorCode}", ex);
            }

            metrics.Accept(getResult);
            // Only a non-empty reply reaches the response processor, so a failed or silent peer
            // yields timings and an error code alone.
            if (getResult.ResponseData != null && getResult.ResponseData.Length > 0)
                metrics.Accept(_responseProcessor.Process(getResult.ResponseData, cancellationToken));

            return new[] { metrics };
        }

        private static string GetErrorCode(Exception ex)
        {
            // The client wraps each failure; cancellation means the step ran out of time, any
            // other failure of connect, send or receive is a socket failure.
            var inner = ex is ClientConnectException || ex is ClientSendException || ex is ClientReceiveException
                ? ex.InnerException ?? ex
                : ex;
            // An AggregateException is checked only one level deep. Example: a
            // ClientReceiveException wrapping an OperationCanceledException gives too-much-time;
            // one wrapping any other exception gives the socket failure code.
            if (inner is OperationCanceledException ||
                inner is AggregateException ae && ae.InnerException is OperationCanceledException)
                return ErrorTooMuchTime;
            return PortTestErrors.ErrorSocketFailure;
        }
    }
}
