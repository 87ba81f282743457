using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Hosting.DnsResolver.Interfaces;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Dns
{
    /// <summary>
    /// Resolves through the system resolver or, via the lookup client, through a given DNS server,
    /// timing each lookup and picking one address by strategy.
    /// </summary>
    public class FxDnsProvider : IDnsResolverProvider3
    {
        /// <summary>
        /// Windows specific socket error Constatn, WSANO_DATA is no longer in use
        /// and removed from the .NET Core/Stantard
        /// Alternative - socketError = (SocketError)error.ErrorCode;
        /// This is the way how .NET creates SocketExceptions for known SocketException types.
        /// The "not found" type in error.ErrorCode is always the WSANO_DATA
        /// </summary>
        [Obsolete("[XPLAT] Portability issue.")]
        private const int WSANO_DATA = 11004;

        /// <summary>
        /// Prepare for time boxing.
        /// </summary>
        private ITimingProvider2 _timingProvider2; 

        private readonly ILookupClient _lookupClient;
        /// <summary>
        /// This constructor leaves the lookup client null, so the DNS-server path fails inside the
        /// timed call and comes back as the returned exception.
        /// </summary>
        public FxDnsProvider(ITimingProvider timingProvider)
        {
            // The cast throws InvalidCastException here if the timing provider does not also
            // implement ITimingProvider2.
            _timingProvider2 = (ITimingProvider2)timingProvider;
        }

        public IPAddress[] GetHostAddresses(string hostNameOrAddress) { return System.Net.Dns.GetHostAddresses(hostNameOrAddress); }


        /// <summary>
        /// Throwing wrapper over SafeTimedResolveHost: a lookup failure or an empty address list is
        /// rethrown instead of returned.
        /// </summary>
        public Tuple<TimeFrame, IPAddress> TimedResolveHost(string hostNameOrAddress, DnsAddressSelectionStrategy addressSelectStrategy = DnsAddressSelectionStrategy.LastIpAddress)
        {
            var result = this.SafeTimedResolveHost(hostNameOrAddress, addressSelectStrategy);
            var timing = result.Item1;
            var ip = result.Item2;
            var error = result.Item3;
            if (null != error) throw error;
            return Tuple.Create(timing, ip);
        }

        public (TimeFrame, IPAddress, Exception) SafeTimedResolveHost(string hostNameOrAddress, DnsAddressSelectionStrategy addressSelectStrategy = DnsAddressSelectionStrategy.LastIpAddress)
        {
            
            IPAddress[] addrs = null;
            IPAddress ip = null;
            // Only the lookup runs inside the timed call, so the time frame covers name resolution
            // alone, not address selection.
            var result = _timingProvider2.SafeTimeExecution(() => { addrs = this.GetHostAddresses(hostNameOrAddress); });
            var timing = result.Item1;
            var error = result.Item2;

            // SelectAddress runs outside the timing; an empty result comes back as the returned
            // error.
            if (null != addrs)
            {
                try { ip = this.SelectAddress(addrs, addressSelectStrategy); }
                catch (SocketException e) { error = e; }
            }

            return (timing, ip, error);
        }

        #region IDnsResolverProvider2

        /// <summary>
        /// Safely resolves given hostname to an ip address using given dns server.
        /// Returns address (null if unsuccessful), timeframe and exception (null if successful)
        /// Method exists for Harmony plugins.
        /// </summary>
        public (TimeFrame, IPAddress, Exception) SafeTimedResolveHostUsingDnsServer(
            IPEndPoint dnsServer, 
            string hostNameOrAddress,
            AddressFamily hostAddressFamily,
            DnsAddressSelectionStrategy addressSelectStrategy = DnsAddressSelectionStrategy.LastIpAddress,
            CancellationToken cancellationToken = default(CancellationToken)
        )
        {
            // required to deal with .NET Standard 2.0 out parameter limitation in lambda expression
            var timeFrameOut = TimeFrame.Invalid;
            IPAddress ipAddressOut = null;
            // This placeholder is always overwritten by the out parameter, which is null when the
            // lookup succeeds.
            Exception exceptionOut = new NotImplementedException("Method intended for Harmony stack only, not to be called in legacy Agent.");
            InternalSafeTimedResolveHostUsingDnsServer(
                dnsServer,
                hostNameOrAddress,
                hostAddressFamily,
                addressSelectStrategy,
                cancellationToken,
                out timeFrameOut,
                out ipAddressOut,
                out exceptionOut    
            );
            return (timeFrameOut, ipAddressOut, exceptionOut);
        }

        private void InternalSafeTimedResolveHostUsingDnsServer(
            IPEndPoint dnsServer,
            string hostNameOrAddress,
            AddressFamily hostAddressFamily,
            DnsAddressSelectionStrategy addressSelectStrategy,
            CancellationToken cancellationToken,
            out TimeFrame timeFrame, out IPAddress ipAddress, out Exception exception
        )
        {
            IPAddress[] addrs = null;
            var result = _timingProvider2.SafeTimeExecution(() =>
            {
                addrs = _lookupClient.GetHostAddresses(dnsServer, hostNameOrAddress, hostAddressFamily, cancellationToken);
            });
            var timing = result.Item1;
            var error = result.Item2;
            timeFrame = timing;
            exception = error;
            ipAddress = null;
            // An empty address list is reported through the exception out parameter.
            if (null != addrs)
            {
                try { ipAddress = this.SelectAddress(addrs, addressSelectStrategy); }
                catch (SocketException e) { exception = e; }
            }
        }

        private IPAddress SelectAddress(IPAddress[] addrs, DnsAddressSelectionStrategy addressSelectionStrategy)
        {
            // An empty list is reported as a socket "no data" error, the same kind a failed lookup
            // would raise.
            if (0 == addrs.Length) throw new SocketException(WSANO_DATA);
            switch (addressSelectionStrategy)
            {
                case DnsAddressSelectionStrategy.FirstIpAddress:
                    return addrs.First();

                case DnsAddressSelectionStrategy.LastIpAddress:
                    return addrs.Last();

                case DnsAddressSelectionStrategy.RandomIpAddress:
                    // A fresh Random per call; Next(Length) yields 0..Length-1, so the index is
                    // always in range.
                    var random = new Random();
                    var index = random.Next(addrs.Length);
                    return addrs[index];

                // Unknown strategy values fall back to the first address.
                default:
                    return addrs.First();
            }
        }

        #endregion
        
        public FxDnsProvider(ITimingProvider timingProvider, ILookupClient lookupClient)
        {
            _timingProvider2 = (ITimingProvider2)timingProvider;
            _lookupClient = lookupClient;
        }
    }
}
