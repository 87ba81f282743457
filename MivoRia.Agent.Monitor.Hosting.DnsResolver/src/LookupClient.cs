/*
 * Resolves a host name to IP addresses by querying a caller-chosen DNS server synchronously.
 * GetHostAddresses validates its arguments, gets a new resolver for that server from the factory,
 * then queries AAAA records first when IPv6 is requested and falls back to A records when none
 * come back. Each query blocks on the resolver's task with the caller's token, and failures are
 * turned into SocketException or OperationCanceledException. An empty result is returned as null,
 * not as an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Agent.Monitor.Hosting.DnsResolver.Interfaces;
using Heijden.DNS;

namespace MivoRia.Agent.Monitor.Hosting.DnsResolver
{
    public class LookupClient : ILookupClient
    {
        private const int MaxHostNameLength = 255;
        private readonly IResolverFactory _resolverFactory;

        public LookupClient(IResolverFactory resolverFactory)
        {
            _resolverFactory = resolverFactory;
        }

        /// <summary>
        /// The family is a preference, not a filter: an IPv6 request with no AAAA answer can return
        /// IPv4 addresses.
        /// </summary>
        public IPAddress[] GetHostAddresses(IPEndPoint dnsServer, string hostNameOrAddress,
            AddressFamily hostAddressFamily, CancellationToken cancellationToken)
        {
            // Checked before validation, so an already-cancelled call throws
            // OperationCanceledException even when the arguments are invalid.
            cancellationToken.ThrowIfCancellationRequested();
            ValidateArguments(dnsServer, hostNameOrAddress, hostAddressFamily);
            var resolver = _resolverFactory.Create(dnsServer);

            List<IPAddress> ipAddresses = null;
            try
            {
                if (hostAddressFamily == AddressFamily.InterNetworkV6)
                    ipAddresses = QueryDnsServer(hostNameOrAddress, resolver, QType.AAAA, cancellationToken);

                // Also the only query for IPv4 requests, since ipAddresses is still null on that
                // path.
                if (ipAddresses == null || !ipAddresses.Any())
                    ipAddresses = QueryDnsServer(hostNameOrAddress, resolver, QType.A, cancellationToken);
            }
            catch (AggregateException e)
            {
                // Task.Wait wraps task failures in AggregateException; a cancelled inner task
                // becomes OperationCanceledException, and any other inner failure becomes a plain
                // SocketException without its details.
                if (e.InnerException?.GetType().Equals(typeof(TaskCanceledException)) == true)
                    throw new OperationCanceledException(cancellationToken);
                throw new SocketException();
            }
            catch (SocketException)
            {
                // SocketException from VerifyResponse is rethrown unchanged; other exception types
                // pass through uncaught.
                throw;
            }

            // Null and empty lists both give null, so a name with no records returns null.
            return ipAddresses?.Any() != true ? null : ipAddresses.ToArray();
        }

        private List<IPAddress> QueryDnsServer(string hostNameOrAddress, IResolver resolver,
            QType qType, CancellationToken cancellationToken)
        {
            var responseTask = resolver.QueryAsync(hostNameOrAddress, qType);
            // Blocks the calling thread; if the token fires first, Wait throws
            // OperationCanceledException without stopping the query task.
            responseTask.Wait(cancellationToken);
            var response = responseTask.Result;
            // Any non-blank error text in the response ends the lookup with SocketException, with
            // no fallback to A records.
            VerifyResponse(response.Error);

            List<IPAddress> ipAddresses = new List<IPAddress>();
            // Only A and AAAA are handled, matching the two query types GetHostAddresses sends.
            if (qType == QType.A)
                ipAddresses = response.RecordsA.Select(rec_ => rec_.Address).ToList();
            else if (qType == QType.AAAA)
                ipAddresses = response.RecordsAAAA.Select(rec_ => rec_.Address).ToList();
            else
                throw new InvalidOperationException($"INTERNAL INTEGRITY FAILURE! Unexpected query type {qType} " +
                                                    $"provided and is not supported. Double-check the parameters passed to this method.");

            return ipAddresses;
        }

        private void ValidateArguments(IPEndPoint dnsServer, string hostNameOrAddress, AddressFamily hostAddressFamily)
        {
            ValidateDnsServer(dnsServer);
            ValidateHostNameOrAddress(hostNameOrAddress);
            ValidateHostAddressFamily(hostAddressFamily);
        }

        private void ValidateDnsServer(IPEndPoint dnsServer)
        {
            if (dnsServer == null)
                throw new ArgumentNullException(nameof(dnsServer));
            if (dnsServer.Address == null)
                throw new ArgumentNullException(nameof(dnsServer.Address));
            if (dnsServer.Address.Equals(IPAddress.Any) ||
                dnsServer.Address.Equals(IPAddress.Broadcast) ||
                dnsServer.Address.Equals(IPAddress.IPv6Any) ||
                dnsServer.Address.Equals(IPAddress.IPv6Loopback) ||
                dnsServer.Address.Equals(IPAddress.IPv6None) ||
                dnsServer.Address.Equals(IPAddress.Loopback) ||
                dnsServer.Address.Equals(IPAddress.None))
                throw new ArgumentOutOfRangeException(nameof(dnsServer.Address),
                    "The IPAddress of dnsServer endpoint cannot contain any of the reserved IP addresses " +
                    "defined in https://docs.microsoft.com/en-us/dotnet/api/system.net.ipaddress?view=netcore-3.1#fields");
        }

        private void ValidateHostAddressFamily(AddressFamily hostAddressFamily)
        {
            // Any other family, such as Unspecified, is rejected before a query is sent.
            if (hostAddressFamily != AddressFamily.InterNetwork &&
                hostAddressFamily != AddressFamily.InterNetworkV6)
                throw new NotSupportedException($"Only {AddressFamily.InterNetwork} and {AddressFamily.InterNetworkV6} " +
                                                $"values are supported for {nameof(hostAddressFamily)}");
        }

        private void ValidateHostNameOrAddress(string hostNameOrAddress)
        {
            if (hostNameOrAddress == null)
                throw new ArgumentNullException(nameof(hostNameOrAddress));
            if (string.IsNullOrWhiteSpace(hostNameOrAddress))
                throw new ArgumentOutOfRangeException(nameof(hostNameOrAddress),
                    "Cannot be an empty or all-whitespace string");
            // A 255-character name passes; a 256-character one throws before any resolver is
            // created.
            if (hostNameOrAddress.Length > MaxHostNameLength)
                throw new ArgumentOutOfRangeException(nameof(hostNameOrAddress));
        }

        /// <summary>
        /// Null or blank error text counts as success.
        /// </summary>
        private static void VerifyResponse(string error)
        {
            if (!string.IsNullOrWhiteSpace(error))
                throw new SocketException();
        }
    }
}
