// Replaces the in-house MailKit fork's timed ImapClient.Connect(Uri, CancellationToken, IDnsResolverProvider,
// ITimingProvider, DnsAddressSelectionStrategy) and its Disconnect overload: extension methods over stock
// MailKit 4.18.2 that resolve the host through the monitor's DNS provider, time the socket connect and
// hand the connected socket to ImapClient.Connect(Socket, ...), which reads the greeting (and does TLS).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MailKit.Net.Imap;
using MailKit.Security;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Utilities;

namespace MailKit
{
    /// <summary>
    /// The host name of a timed connect could not be resolved.
    /// </summary>
    public class DnsException : Exception
    {
        public DnsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public static class ImapClientTimedConnectExtensions
    {
        /// <summary>
        /// Connects to imap://host[:port] (STARTTLS when offered) or imaps://host[:port] (TLS at once).
        /// Returns the phase timings measured so far (DnsTime, ConnectTime, WaitTime = greeting and TLS),
        /// the address used and the exception that stopped the connect, or null; it does not throw.
        /// </summary>
        public static Tuple<Dictionary<MailKitTimeSpecs, OptionalOut<TimeFrame>>, IPAddress, Exception> Connect(this ImapClient client,
            Uri uri, CancellationToken cancellationToken, IDnsResolverProvider dnsProvider, ITimingProvider timingProvider,
            DnsAddressSelectionStrategy addressSelectionStrategy)
        {
            var timings = new Dictionary<MailKitTimeSpecs, OptionalOut<TimeFrame>>();
            IPAddress address = null;
            Socket socket = null;
            try
            {
                if (client == null) throw new ArgumentNullException(nameof(client));
                if (uri == null) throw new ArgumentNullException(nameof(uri));

                var secure = uri.Scheme.Equals("imaps", StringComparison.OrdinalIgnoreCase);
                var port = uri.Port > 0 ? uri.Port : secure ? 993 : 143;
                try
                {
                    var resolved = dnsProvider.TimedResolveHost(uri.DnsSafeHost, addressSelectionStrategy);
                    timings[MailKitTimeSpecs.DnsTime] = new OptionalOut<TimeFrame>(resolved.Item1);
                    address = resolved.Item2 ?? throw new SocketException((int)SocketError.HostNotFound);
                }
                catch (Exception e) when (e is SocketException or ArgumentException)
                {
                    return Tuple.Create(timings, address, (Exception)new DnsException($"Cannot resolve {uri.DnsSafeHost}", e));
                }

                socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                timings[MailKitTimeSpecs.ConnectTime] = new OptionalOut<TimeFrame>(timingProvider.TimeExecution(
                    () => socket.ConnectAsync(address, port, cancellationToken).AsTask().GetAwaiter().GetResult()));

                var options = secure ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTlsWhenAvailable;
                timings[MailKitTimeSpecs.WaitTime] = new OptionalOut<TimeFrame>(timingProvider.TimeExecution(
                    () => client.Connect(socket, uri.DnsSafeHost, port, options, cancellationToken)));
                return Tuple.Create(timings, address, (Exception)null);
            }
            catch (Exception e)
            {
                if (!client.IsConnected)
                    socket?.Dispose();
                return Tuple.Create(timings, address, e);
            }
        }

        /// <summary>
        /// Disconnects (sending LOGOUT when quit is true); the fork's provider arguments are not needed here.
        /// </summary>
        public static void Disconnect(this ImapClient client, bool quit, CancellationToken cancellationToken,
            IDnsResolverProvider dnsProvider, ITimingProvider timingProvider)
            => client.Disconnect(quit, cancellationToken);
    }
}
