using System;
using System.Net;
using System.Net.Sockets;
using DaveyM69.Components.SNTP;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Adapters;

/// <summary>
/// Sends one SNTP request over the host's UDP sockets and times the exchange; the SNTP packet
/// work is done by the SNTP library.
/// </summary>
internal class SntpClientAdapter : ISntpClient
{
    public SntpClientAdapter(ISocketServicesProvider socketsProvider, ITimingProvider timingProvider)
    {
        _socketsProvider = socketsProvider ?? throw new ArgumentNullException(nameof(socketsProvider));
        _timingProvider = timingProvider ?? throw new ArgumentNullException(nameof(timingProvider));
    }

    public SntpResult GetNow(IPAddress address, ushort port, Milliseconds sendAndReceiveTimeout)
    {
        // begin is taken before the socket is made, so failure results time the whole attempt.
        var begin = _timingProvider.GetTimestamp();
        try
        {
            using var udpClient = _socketsProvider.CreateUdpClient();
            // Connecting a UDP socket fixes the peer, so datagrams from other endpoints are not
            // received.
            udpClient.Connect(address, port);
            // The request carries the current UTC time as its transmit time.
            var request = SNTPData.GetClientRequest(DateTime.UtcNow);
            udpClient.Send(request, request.Length);
            var receive = udpClient.ReceiveAsync();
            // On timeout no reply is read; the socket-failure key is reported with the time spent
            // so far.
            if (!receive.Wait((int) sendAndReceiveTimeout))
                return SntpResult.Create("cp-ntp.results.error.other-socket-failure", begin, _timingProvider.GetTimestamp(), null, null);
            // end is taken as soon as the reply arrives, before parsing, so the parse time is not
            // counted.
            var end = _timingProvider.GetTimestamp();
            // The arrival time is needed as the destination timestamp of the exchange.
            var data = new SNTPData(receive.Result.Buffer, DateTime.UtcNow);
            // The reply must come from a server (mode 4); stratum 0 is a kiss-of-death packet.
            if (data.Mode != Mode.Server)
                return SntpResult.Create("cp-ntp.results.error.invalid-operating-mode", begin, end, null, null);
            if (data.Stratum == Stratum.Unspecified)
                return SntpResult.Create("cp-ntp.results.error.kiss-of-death-code-received", begin, end, null, null);
            // Only here do the parsed data and the server's transmit time go out.
            return SntpResult.Create(null, begin, end, SntpData.Create(data), data.TransmitDateTime);
        }
        catch (AggregateException ex) when (ex.InnerException is SocketException)
        {
            // Wait wraps a failed receive in AggregateException, so the socket error is unwrapped
            // here.
            return SntpResult.Create("cp-ntp.results.error.other-socket-failure", begin, _timingProvider.GetTimestamp(), null, null);
        }
        catch (SocketException)
        {
            return SntpResult.Create("cp-ntp.results.error.other-socket-failure", begin, _timingProvider.GetTimestamp(), null, null);
        }
        catch (ArgumentException)
        {
            // a reply shorter than an SNTP packet
            return SntpResult.Create("cp-ntp.results.error.unknown-failure", begin, _timingProvider.GetTimestamp(), null, null);
        }
    }

    private readonly ISocketServicesProvider _socketsProvider;
    private readonly ITimingProvider _timingProvider;
}
