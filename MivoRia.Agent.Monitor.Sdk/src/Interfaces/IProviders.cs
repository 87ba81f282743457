using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Proxy;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Entities;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    /// <summary>
    /// Timed name resolution; throws the lookup's error.
    /// </summary>
    public interface IDnsResolverProvider
    {
        Tuple<TimeFrame, IPAddress> TimedResolveHost(string hostNameOrAddress, DnsAddressSelectionStrategy addressSelectStrategy = DnsAddressSelectionStrategy.LastIpAddress);
    }

    /// <summary>
    /// Timed name resolution that returns the lookup's error instead of throwing it.
    /// </summary>
    public interface IDnsResolverProvider2 : IDnsResolverProvider
    {
        (TimeFrame, IPAddress, Exception) SafeTimedResolveHost(string hostNameOrAddress, DnsAddressSelectionStrategy addressSelectStrategy = DnsAddressSelectionStrategy.LastIpAddress);
    }

    /// <summary>
    /// Adds lookups through a given DNS server.
    /// </summary>
    public interface IDnsResolverProvider3 : IDnsResolverProvider2
    {
        (TimeFrame, IPAddress, Exception) SafeTimedResolveHostUsingDnsServer(IPEndPoint dnsServer, string hostNameOrAddress, AddressFamily hostAddressFamily,
            DnsAddressSelectionStrategy addressSelectStrategy = DnsAddressSelectionStrategy.LastIpAddress, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Resolves the host of a URL into a <see cref="DnsResult"/> that carries an error code instead
    /// of throwing.
    /// </summary>
    public interface IDnsResolver
    {
        DnsResult Resolve(Uri url, DnsAddressSelectionStrategy strategy);
    }

    /// <summary>
    /// Creates the sockets and TLS streams a monitor uses.
    /// </summary>
    public interface ISocketServicesProvider
    {
        ITcpClient CreateTcpClient();

        IUdpClient CreateUdpClient();

        ISslStream CreateSslStream(IStream innerStream);

        ISslStream CreateSslStream(IStream innerStream, bool leaveInnerStreamOpen);

        ISslStream CreateSslStream(IStream innerStream, bool leaveInnerStreamOpen, RemoteCertificateValidationCallback userCertificateValidationCallback);

        ISslStream CreateSslStream(IStream innerStream, bool leaveInnerStreamOpen, RemoteCertificateValidationCallback userCertificateValidationCallback,
            LocalCertificateSelectionCallback userCertificateSelectionCallback);

        ISslStream CreateSslStream(IStream innerStream, bool leaveInnerStreamOpen, RemoteCertificateValidationCallback userCertificateValidationCallback,
            LocalCertificateSelectionCallback userCertificateSelectionCallback, EncryptionPolicy encryptionPolicy);
    }

    /// <summary>
    /// Creates HTTP requests.
    /// </summary>
    public interface IHttpServicesProvider
    {
        IWebRequest CreateWebRequest(Uri requestUrl);

        IWebRequest CreateWebRequest(string requestUrlString);
    }

    /// <summary>
    /// Hands out the processor that evaluates proxy auto-config files.
    /// </summary>
    public interface IPacServicesProvider
    {
        IPacProcessor CreatePacProcessor();
    }

    /// <summary>
    /// Packet capture; the host registers a provider with no capture.
    /// </summary>
    public interface IPcapServicesProvider
    {
    }
}
